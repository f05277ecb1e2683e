using System.Collections.Generic;
using UnityEngine;

namespace combat.replay
{
	/// <summary>
	/// Recorded when the player sends a mech somewhere in a live battle (a tap on the ground with it
	/// selected). Played back, the mech gets the same order (CombatDispatcher.OnMove). The record
	/// keeps the mech by its game id, its place in the fight's line-up, the same in every run.
	/// </summary>
	public class Move : combat.Event
	{
		private int m_owner;
		private Vector3 m_position;
		// the mech's game id, as it stands when the order is given
		private int m_mech;

		public Move(int owner, Vector3 position)
		{
			m_owner = owner;
			m_position = position;
			m_mech = Engine.ObjectManager.instance.getMechGameId(owner);
		}

		public override void execute()
		{
			if (CombatDispatcher.instance.OnMove != null)
			{
				CombatDispatcher.instance.OnMove(m_owner, m_position);
			}
		}

		public override List<object> save()
		{
			return new List<object> { "move", m_mech, m_position.x, m_position.y, m_position.z };
		}
	}
}
