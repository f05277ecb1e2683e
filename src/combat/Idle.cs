using UnityEngine;
using Engine;
using world;

namespace combat
{
	/// <summary>
	/// The input layer at rest, on the home base and in combat. A press on the ground hands over
	/// to the layer that DownLayer makes (a GroundStart, which pans or ends in a new Idle; in a
	/// fight a FirstGroundDown); on the home base this layer gives way to it, in combat it stays
	/// below it. Only the top layer of the
	/// stack reacts. Selecting mechs in combat is the part in Idle.Selection.cs: it comes into the
	/// build with the layers it makes.
	/// </summary>
	public partial class Idle : Layer
	{
		private bool m_active;

		public Idle()
		{
		}

		public override void init()
		{
			base.init();
			WorldInput.instance.OnStart += onWorldInputStart;
			onInit();
		}

		public override void deinit()
		{
			m_active = false;
			WorldInput.instance.OnStart -= onWorldInputStart;
			onDeinit();
			base.deinit();
		}

		public override void enable()
		{
			base.enable();
			m_active = true;
		}

		public override void disable()
		{
			m_active = false;
			base.disable();
		}

		/// <summary>
		/// The layer that takes over a press on the ground at pos: in a fight, a tap (a mech
		/// selected, or the selected ones sent there) or a pan (FirstGroundDown).
		/// </summary>
		protected virtual Layer DownLayer(Vector3 pos)
		{
			if (CombatState.instance != null && !CombatState.ScoutMode())
			{
				return new FirstGroundDown(pos);
			}
			return new GroundStart(pos);
		}

		private void onWorldInputStart(Vector3 pos)
		{
			if (!m_active)
			{
				return;
			}

			Layer down = DownLayer(pos);
			if (down == null)
			{
				return;
			}
			if (CombatState.instance == null)
			{
				LayerManager.Current.removeLayer(this);
			}
			LayerManager.Current.addLayer(down);
		}

		partial void onInit();

		partial void onDeinit();
	}
}
