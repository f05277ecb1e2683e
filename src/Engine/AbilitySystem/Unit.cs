namespace Engine.AbilitySystem
{
	/// <summary>
	/// A unit of the ability system. Weapon names it (its Unit alias) but uses none of it yet.
	/// </summary>
	public class Unit
	{
	}
}
