using System.Collections.Generic;
using UnityEngine;

namespace combat.replay
{
	/// <summary>
	/// Recorded when the player sends a mech somewhere in a live battle: the mech by its game id (its
	/// place in the fight's line-up, the same in every run) and where it goes. Played back, the mech
	/// of that game id gets the same order (CombatDispatcher.OnMove).
	/// </summary>
	public class Move : combat.Event
	{
		private int m_mech;
		private Vector3 m_position;

		public Move(int mech, Vector3 position)
		{
			m_mech = mech;
			m_position = position;
		}

		public override void execute()
		{
			int id = Engine.ObjectManager.instance.getMechUnityId(m_mech);
			if (id != -1 && CombatDispatcher.instance.OnMove != null)
			{
				CombatDispatcher.instance.OnMove(id, m_position);
			}
		}

		public override List<object> save()
		{
			return new List<object> { "move", m_mech, m_position.x, m_position.y, m_position.z };
		}
	}
}
