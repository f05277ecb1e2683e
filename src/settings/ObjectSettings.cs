namespace settings
{
	/// <summary>
	/// Settings shared by the objects' costs: the resource a cost is paid in, by its index in a cost
	/// array (the same values as Player.RESOURCE_*).
	/// </summary>
	public class ObjectSettings
	{
		public class Costs
		{
			public enum ECost
			{
				PowerCell = world.Player.RESOURCE_POWER_CELLS,
				HonorRating = world.Player.RESOURCE_RATING,
				UpgradePoints = world.Player.RESOURCE_XP,
				PurchasedPhazon = world.Player.RESOURCE_PHAZON,
				Credits = world.Player.RESOURCE_CREDITS,
				Influence = world.Player.RESOURCE_INFLUENCE
			}
		}
	}
}
