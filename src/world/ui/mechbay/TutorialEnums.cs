namespace world.ui.mechbay
{
	/// <summary>
	/// Tutorial steps of the mech bay, by their index in the player's TutorialData.
	/// </summary>
	public static class TutorialEnums
	{
		public enum EPhase
		{
			/// <summary>
			/// The first loadout tutorial, run on the deploy screen while it is pending; until it is
			/// done the loadout and customize buttons stay off.
			/// </summary>
			OPEN_COMPONENT = 17,
		}
	}
}
