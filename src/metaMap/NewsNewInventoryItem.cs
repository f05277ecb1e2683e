using world;

/// <summary>
/// News of an item put into the player's inventory without being equipped (a black market or
/// smuggler purchase, a promotion's weapon). Its Id is the item's template id; it counts while
/// the item is still in the inventory.
/// </summary>
public class NewsNewInventoryItem : NewsEntry
{
	public NewsNewInventoryItem() : base(NewsCategory.NewInventoryItem)
	{
	}

	public override bool isCountable(Player player)
	{
		return base.isCountable(player) && player != null && player.inventoryCount(Id) > 0;
	}
}
