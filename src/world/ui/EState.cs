namespace world.ui
{
	/// <summary>
	/// Where the player is, as combat.CombatState.Location holds it: City (0) is the player's own
	/// base; another location is the target's.
	/// </summary>
	public enum EState
	{
		City = 0
	}
}
