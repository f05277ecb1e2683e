using System.Collections.Generic;

namespace combat.replay
{
	/// <summary>
	/// Recorded when a blink ends: whether the unit bounced back to where it came from. Played
	/// back, it tells the unit's blink (CombatDispatcher.OnReplayBlinkReturn) to do the same.
	/// </summary>
	public class BlinkReturn : combat.Event
	{
		private int m_owner;
		private bool m_return;
		private int m_mech;

		public BlinkReturn(int owner, bool returnBlink)
		{
			m_owner = owner;
			m_return = returnBlink;
			m_mech = Engine.ObjectManager.instance.getMechGameId(owner);
		}

		public override void execute()
		{
			if (CombatDispatcher.instance.OnReplayBlinkReturn != null)
			{
				CombatDispatcher.instance.OnReplayBlinkReturn(m_owner, m_return);
			}
		}

		public override List<object> save()
		{
			return new List<object> { "blinkReturn", m_mech, m_return };
		}
	}
}
