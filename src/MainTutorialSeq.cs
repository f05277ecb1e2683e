/// <summary>
/// The steps of the main tutorial that the home base checks, by their index in the player's
/// TutorialData (the numbers the combat and mech bay code use for the same steps: 1 the first
/// tutorial deploy, 5 the flyby hint, 15 and 27 the mech bay battles, 17 the mech grid, 22 the
/// command rank upgrade).
/// </summary>
public enum MainTutorialSeq
{
	OPENING_INVASION = 0,
	BUILD_MENU = 2,
	REPAIR_FIRST_MECH = 3,
	FIRST_INVASION = 4,
	META_UNLOCKED = 6,
	META_FIRST_WIN = 7,
	META_SECOND_WIN = 8,
	HANGAR_UNLOCKED = 9,
	RANK_UPGRADE_2 = 22,
}
