using settings;

namespace zonewar
{
	/// <summary>
	/// The war has started: the alliances are matched, then the first placement begins. No round
	/// is fought yet.
	/// </summary>
	public class Lobby : MetaState
	{
		protected override string Key { get { return "lobby"; } }
		protected override string Next { get { return "placement"; } }
		protected override int Duration { get { return ZoneWarSettings.LobbyTime; } }

		public override int getRound(int round)
		{
			return 0;
		}
	}
}
