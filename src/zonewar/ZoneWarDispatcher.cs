namespace zonewar
{
	/// <summary>
	/// Events of the zone war: the server's signal that the war changed (the state fetches it
	/// again), and the state, its logs and the alliances' scores having been updated.
	/// </summary>
	public class ZoneWarDispatcher
	{
		public static ZoneWarDispatcher Instance = new ZoneWarDispatcher();

		public delegate void onEvent();

		public onEvent OnSignalReceived;
		public onEvent OnStateUpdated;
		public onEvent OnLogsUpdated;
		public onEvent OnScoreUpdated;

		public static void stateUpdated()
		{
			if (Instance.OnStateUpdated != null)
				Instance.OnStateUpdated();
		}

		public static void logsUpdated()
		{
			if (Instance.OnLogsUpdated != null)
				Instance.OnLogsUpdated();
		}

		public static void scoreUpdated()
		{
			if (Instance.OnScoreUpdated != null)
				Instance.OnScoreUpdated();
		}
	}
}
