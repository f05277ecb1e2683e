namespace zonewar
{
	/// <summary>
	/// What a zone war fight leaves for the home base: OpenScreen asks the base to open the zone
	/// war screen when it is back (WorldInstance does, and clears it).
	/// </summary>
	public class ZoneWarCombatState
	{
		public static bool OpenScreen;
	}
}
