using UnityEngine;
using Engine;
using utils;

namespace world.tutorial
{
	/// <summary>
	/// The input layer while the tutorial waits for a tap on one object: a press and release on
	/// the object (or on a part of it) calls the handler and hands over to a new idle layer. Any
	/// other touch does nothing, and only the top layer of the stack reacts.
	/// </summary>
	public class TutorialObjectClick : Layer
	{
		public delegate void OnEvent();

		private OnEvent m_onClick;
		private GameObject m_target;
		private bool m_active;
		private bool m_pressed;

		public TutorialObjectClick(OnEvent onClick, GameObject target)
		{
			m_onClick = onClick;
			m_target = target;
		}

		public override void init()
		{
			base.init();
			WorldInput.instance.OnStart += onWorldInputStart;
			WorldInput.instance.OnEnd += onWorldInputEnd;
		}

		public override void deinit()
		{
			m_active = false;
			WorldInput.instance.OnStart -= onWorldInputStart;
			WorldInput.instance.OnEnd -= onWorldInputEnd;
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
			m_pressed = false;
			base.disable();
		}

		private void onWorldInputStart(Vector3 pos)
		{
			m_pressed = m_active && onTarget(pos);
		}

		private void onWorldInputEnd(Vector3 pos)
		{
			if (!m_pressed || !onTarget(pos))
			{
				m_pressed = false;
				return;
			}

			m_pressed = false;
			LayerManager.Current.removeLayer(this);
			LayerManager.Current.addLayer(new combat.Idle());
			m_onClick();
		}

		private bool onTarget(Vector3 pos)
		{
			GameObject hit = GroundUtils.getObject(pos);
			return hit != null && m_target != null && hit.transform.IsChildOf(m_target.transform);
		}
	}
}
