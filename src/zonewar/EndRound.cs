using settings;
using world;

namespace zonewar
{
	/// <summary>
	/// A round has ended: the hexes it took (the war's HexAddedLogs) count as seen, and when its
	/// time is up the next round's placement begins, or, after the last round, the war is over.
	/// </summary>
	public class EndRound : MetaState
	{
		private ZoneWarState m_state;

		public EndRound(ZoneWarState state)
		{
			m_state = state;
		}

		protected override string Key { get { return "endround"; } }
		protected override string Next { get { return (m_state.Round >= ZoneWarSettings.Rounds) ? "inactive" : "placement"; } }
		protected override int Duration { get { return ZoneWarSettings.EndRoundTime; } }

		public override void init(System.Collections.Generic.Dictionary<string, object> data)
		{
			base.init(data);
			ZoneWarData seen = Player.getPlayer(UserSerialization.ELocation.Home).ZoneWar;
			foreach (ZoneWarLog log in m_state.Logs)
			{
				if (log is HexAddedLog)
					seen.done(log.Id);
			}
		}

		public override string update(float time)
		{
			string next = base.update(time);
			if (next != Key)
			{
				m_state.Round++;
				next = Next;
			}
			return next;
		}
	}
}
