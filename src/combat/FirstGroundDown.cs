using Engine;
using UnityEngine;
using world;

namespace combat
{
	/// <summary>
	/// A press on the ground in combat, before it is known to be a tap or a drag. Released where
	/// it was pressed, it is a tap (click); moved away, it goes on as the drag that
	/// GroundStartLayer makes. By default a tap on one of the player's mechs selects it, and a tap
	/// elsewhere on the map sends the selected mechs there (CombatDispatcher.OnMove, for each one), which the
	/// fight's record keeps (a replay's Move).
	/// </summary>
	public class FirstGroundDown : Layer
	{
		private Vector3 m_anchor;

		public FirstGroundDown(Vector3 pos)
		{
			m_anchor = pos;
		}

		public override void init()
		{
			base.init();
			WorldInput.instance.OnMove += onWorldInputMove;
			WorldInput.instance.OnEnd += onWorldInputEnd;
			WorldInput.instance.OnCancel += onWorldInputCancel;
		}

		public override void deinit()
		{
			WorldInput.instance.OnMove -= onWorldInputMove;
			WorldInput.instance.OnEnd -= onWorldInputEnd;
			WorldInput.instance.OnCancel -= onWorldInputCancel;
			base.deinit();
		}

		protected virtual Layer GroundStartLayer(Vector3 pos)
		{
			return new GroundStart(pos);
		}

		protected virtual void click(Vector3 pos)
		{
			GameObject hit = utils.GroundUtils.getObject(pos);
			if (hit != null && ObjectManager.instance.PlayerMechs.Contains(hit))
			{
				if (CombatDispatcher.instance.OnCharacterSelect != null)
				{
					CombatDispatcher.instance.OnCharacterSelect(hit.GetInstanceID());
				}
			}
			else if (CombatDispatcher.instance.OnMove != null)
			{
				Vector3 ground = utils.GroundUtils.getGroundPosition(pos);
				// A tap off the map gives no order: the rigs keep the last one.
				Vector2 size = WorldGrid.instance.Size;
				if (ground.x < 0f || ground.x >= size.x || ground.z < 0f || ground.z >= size.y)
				{
					return;
				}
				foreach (int id in GroupControl.instance.SelectedUnits.ToArray())
				{
					CombatDispatcher.instance.OnMove(id, ground);
					CombatState.Replay.addEvent(new combat.replay.Move(id, ground));
				}
			}
		}

		private void onWorldInputMove(Vector3 pos)
		{
			// The same distance as GroundStart's before a press counts as a drag.
			if ((pos - m_anchor).sqrMagnitude > 0.05f)
			{
				LayerManager.Current.removeLayer(this);
				LayerManager.Current.addLayer(GroundStartLayer(m_anchor));
			}
		}

		private void onWorldInputEnd(Vector3 pos)
		{
			LayerManager.Current.removeLayer(this);
			click(m_anchor);
		}

		private void onWorldInputCancel(Vector3 pos)
		{
			LayerManager.Current.removeLayer(this);
		}
	}
}
