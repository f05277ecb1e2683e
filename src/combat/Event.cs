using System.Collections.Generic;

namespace combat
{
	/// <summary>
	/// Something that happens in a fight at a given time: the combat's event queue
	/// (CombatInstance.EventQueue) runs it when its time comes, a replay when it plays it back.
	/// </summary>
	public abstract class Event
	{
		public abstract void execute();

		/// <summary>
		/// The event as a replay's record keeps it: its kind, then its fields (Replay.load reads them
		/// back); null for an event that is not kept.
		/// </summary>
		public virtual List<object> save()
		{
			return null;
		}
	}
}
