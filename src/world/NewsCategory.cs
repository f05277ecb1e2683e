/*
 * Defines news categories, with None as the zero default ahead of four content kinds.
 */
namespace world
{
	public enum NewsCategory
	{
		None,
		NewBuilding,
		MoreOfABuilding,
		NewRigComponent,
		NewInventoryItem
	}
}
