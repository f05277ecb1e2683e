using System.Collections.Generic;
using UnityEngine;

namespace combat.replay
{
	/// <summary>
	/// Recorded for each place the player picked to deploy at. Played back, the replay's deploy
	/// takes the same place (CombatDispatcher.OnPlayerStart).
	/// </summary>
	public class Start : combat.Event
	{
		private Vector3 m_position;

		public Start(Vector3 position)
		{
			m_position = position;
		}

		public override void execute()
		{
			if (CombatDispatcher.instance.OnPlayerStart != null)
			{
				CombatDispatcher.instance.OnPlayerStart(m_position);
			}
		}

		public override List<object> save()
		{
			return new List<object> { "start", m_position.x, m_position.y, m_position.z };
		}
	}
}
