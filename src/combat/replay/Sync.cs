using System.Collections.Generic;

namespace combat.replay
{
	/// <summary>
	/// Recorded every two seconds of a live battle. Played back, the combat events that the units
	/// have queued so far run at once, so the replay stands where the battle stood at that time.
	/// </summary>
	public class Sync : combat.Event
	{
		public Sync()
		{
		}

		public override void execute()
		{
			CombatInstance.EventQueue.execute();
		}

		public override List<object> save()
		{
			return new List<object> { "sync" };
		}
	}
}
