using System.Collections.Generic;

namespace combat.replay
{
	/// <summary>
	/// Recorded when the player quit the battle or its time ran out. Played back, the replayed
	/// battle ends there as the player quitting (CombatDispatcher.OnEnd).
	/// </summary>
	public class Quit : combat.Event
	{
		public Quit()
		{
		}

		public override void execute()
		{
			if (CombatDispatcher.instance.OnEnd != null)
			{
				CombatDispatcher.instance.OnEnd(true, false);
			}
		}

		public override List<object> save()
		{
			return new List<object> { "quit" };
		}
	}
}
