namespace world.ui.mechbay
{
	/// <summary>
	/// Component types by their loadout index, as the player data keys a mech's loadout. The
	/// reactor is the "Core" slot.
	/// </summary>
	public static class ComponentEnums
	{
		public enum EType
		{
			Reactor = Player.LOADOUT_CORE,
			Weapon = Player.LOADOUT_WEAPON,
			Frame = Player.LOADOUT_FRAME,
			Ability = Player.LOADOUT_ABILITY,
			Custom = Player.LOADOUT_CUSTOM,
			Main = Player.LOADOUT_MAIN,
		}
	}
}
