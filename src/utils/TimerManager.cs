namespace utils
{
	/// <summary>
	/// Timers of the units' code. PlayerAI names the class; none of its members is called by the
	/// code yet, so it holds none.
	/// </summary>
	public static class TimerManager
	{
	}
}
