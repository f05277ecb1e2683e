namespace zonewar
{
	/// <summary>
	/// Before a war: it waits for the start the server has set (none without its data), then the
	/// alliances meet in the lobby. No round is fought yet.
	/// </summary>
	public class Schedule : MetaState
	{
		protected override string Key { get { return "schedule"; } }
		protected override string Next { get { return "lobby"; } }
		protected override int Duration { get { return -1; } }

		public override int getRound(int round)
		{
			return 0;
		}
	}
}
