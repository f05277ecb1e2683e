namespace combat
{
	/// <summary>
	/// The saving of a fight's outcome. PlayerAI names it (its CombatSerialization alias) but
	/// calls none of it yet.
	/// </summary>
	public static class CombatSerialization
	{
	}
}
