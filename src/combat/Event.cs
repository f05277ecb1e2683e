namespace combat
{
	/// <summary>
	/// Something that happens in a fight at a given time: the combat's event queue
	/// (CombatInstance.EventQueue) runs it when its time comes, a replay when it plays it back.
	/// </summary>
	public abstract class Event
	{
		public abstract void execute();
	}
}
