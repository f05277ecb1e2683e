namespace world
{
	/// <summary>
	/// The home player while a battle replay plays: its data is shown as it was, so the inbox is not
	/// worked through and nothing it does is sent to the server.
	/// </summary>
	public class ReplayPlayer : HomePlayer
	{
		public ReplayPlayer() : base()
		{
		}

		protected override bool ProcessInbox
		{
			get { return false; }
		}

		public override void combatStarted()
		{
		}

		public override void combatEnded()
		{
		}
	}
}
