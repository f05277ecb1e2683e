namespace world.ui
{
	/// <summary>
	/// Invasion is 0, the value of an unset topic.
	/// </summary>
	public enum InboxTopic
	{
		Invasion,
		Message,
		Attack,
		Reward,
		Alliance,
		// the log's rung, which an invasion's row shows too
		All = Invasion
	}
}
