using System.Collections.Generic;

namespace zonewar
{
	/// <summary>
	/// One entry of the zone war's log, as the server writes it: "id;type;data". Type "hex" is a
	/// hex taken at the end of a round (HexAddedLog). The id marks the entry as seen in the
	/// player's ZoneWarData.
	/// </summary>
	public class ZoneWarLog
	{
		public const char SEPARATOR = ';';

		public string Id;

		public static ZoneWarLog Create(string log)
		{
			string[] parts = log.Split(SEPARATOR);
			ZoneWarLog result = (parts.Length > 1 && parts[1] == HexAddedLog.TYPE) ? new HexAddedLog() : new ZoneWarLog();
			result.Id = parts[0];
			return result;
		}

		/// <summary>
		/// Whether logs holds the entry of that text already (the same id).
		/// </summary>
		public static bool exists(string log, List<ZoneWarLog> logs)
		{
			string id = log.Split(SEPARATOR)[0];
			return logs.Exists(l => l.Id == id);
		}
	}
}
