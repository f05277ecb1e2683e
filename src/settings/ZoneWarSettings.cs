using System;
using System.Collections.Generic;

namespace settings
{
	/// <summary>
	/// The zone war's settings, read from the "zoneWar" section of the config: the war map is a
	/// square of MapSize by MapSize hexes; a war is fought in Rounds rounds. The times (seconds) are
	/// how long a state lasts when the client enters it itself, without the server's end time.
	/// </summary>
	public class ZoneWarSettings : SettingsReader
	{
		public static int MapSize;
		public static int Rounds;
		public static int LobbyTime;
		public static int PlacementTime;
		public static int RoundTime;
		public static int EndRoundTime;
		public static int InactiveTime;

		/// <summary>
		/// Zone wars are optional: without the section the map keeps its default size.
		/// </summary>
		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> zoneWar = config.ContainsKey("zoneWar") ? config["zoneWar"] as Dictionary<string, object> : null;
			if (zoneWar == null)
			{
				zoneWar = new Dictionary<string, object>();
			}

			MapSize = getPossibleInt(zoneWar, "MapSize", 7);
			Rounds = getPossibleInt(zoneWar, "Rounds", 3);
			LobbyTime = getPossibleInt(zoneWar, "LobbyTime", 3600);
			PlacementTime = getPossibleInt(zoneWar, "PlacementTime", 3600);
			RoundTime = getPossibleInt(zoneWar, "RoundTime", 86400);
			EndRoundTime = getPossibleInt(zoneWar, "EndRoundTime", 600);
			InactiveTime = getPossibleInt(zoneWar, "InactiveTime", 86400);
		}
	}
}
