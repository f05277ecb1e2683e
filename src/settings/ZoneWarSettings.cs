using System;
using System.Collections.Generic;

namespace settings
{
	/// <summary>
	/// The zone war's settings, read from the "zoneWar" section of the config: the war map is a
	/// square of MapSize by MapSize hexes.
	/// </summary>
	public class ZoneWarSettings : SettingsReader
	{
		public static int MapSize;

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
		}
	}
}
