namespace Engine
{
	/// <summary>
	/// Story steps of the tutorial that the engine's code checks, as TutorialData step ids.
	/// </summary>
	public static class EStoryBit
	{
		// The hangar upgrade intro is the step that leads the player to a second rig.
		public const int HangarUpgradeIntro = TutorialData.SecondRigIntro;
	}
}
