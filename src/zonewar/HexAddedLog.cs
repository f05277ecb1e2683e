namespace zonewar
{
	/// <summary>
	/// A hex taken by an alliance at the end of a round ("id;hex;..."): until the player has seen
	/// it, a war found in its placement is still ending the round before.
	/// </summary>
	public class HexAddedLog : ZoneWarLog
	{
		public const string TYPE = "hex";
	}
}
