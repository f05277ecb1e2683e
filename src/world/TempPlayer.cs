namespace world
{
	/// <summary>
	/// The home player's data loaded only to be read (for the session's stats at start-up): the
	/// inbox is left for the real home player to work through.
	/// </summary>
	public class TempPlayer : HomePlayer
	{
		public TempPlayer() : base()
		{
		}

		protected override bool ProcessInbox
		{
			get { return false; }
		}
	}
}
