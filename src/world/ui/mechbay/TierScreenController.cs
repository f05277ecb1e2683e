namespace world.ui.mechbay
{
	/// <summary>
	/// The research tiers screen: what its pages show, and whether it can be opened yet.
	/// </summary>
	public static class TierScreenController
	{
		/// <summary>
		/// The tutorial step after which mechs can be researched and upgraded (the step that also
		/// shows the upgrade button on the hangar cards).
		/// </summary>
		public const int ENABLED_TUTORIAL_STEP = 22;

		public enum EType
		{
			MechUpgrade,
		}

		public static bool isEnabled()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player.TutorialData.isDone(ENABLED_TUTORIAL_STEP);
		}
	}
}
