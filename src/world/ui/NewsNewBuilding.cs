using settings;

namespace world.ui
{
	/// <summary>
	/// News of a building that a level-up made available in the store. Its Id is the building's
	/// template id; it counts until the player looks at it in the store, as long as the template
	/// is in the config.
	/// </summary>
	public class NewsNewBuilding : NewsEntry
	{
		public NewsNewBuilding() : base(NewsCategory.NewBuilding)
		{
		}

		public override bool isCountable(Player player)
		{
			return base.isCountable(player) && Id != null && ObjectTemplate.Templates.ContainsKey(Id);
		}
	}
}
