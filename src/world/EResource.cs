namespace world
{
	/// <summary>
	/// The resource indices of a cost or balance array (the same values as Player.RESOURCE_*).
	/// Kept as int constants, not an enum, because callers pass them straight to
	/// Player.getResource(int) and index arrays with them.
	/// </summary>
	public static class EResource
	{
		public const int Battle = Player.RESOURCE_XP;		// battle points, priced one to one
		public const int Phazon = Player.RESOURCE_PHAZON;
		public const int Credits = Player.RESOURCE_CREDITS;
		public const int Cash = Player.RESOURCE_CREDITS;		// credits, as the UI names them
		public const int Influence = Player.RESOURCE_INFLUENCE;
		public const int MAX = Player.RESOURCE_COUNT;
	}
}
