using System.Collections.Generic;
using world;

namespace combat
{
	/// <summary>
	/// The resources a battle moves between the two players.
	/// </summary>
	public class CombatResources
	{
		/// <summary>
		/// What the attacker has looted in this fight so far, by resource index.
		/// </summary>
		public int[] LootedByAttacker = new int[Player.RESOURCE_COUNT];

		/// <summary>
		/// What the attacker can loot from the defender's base, by resource index.
		/// </summary>
		public int[] AttackerLootAvailable = new int[Player.RESOURCE_COUNT];

		/// <summary>
		/// The loot that the fight's bonuses add to what is available so far, by resource index.
		/// </summary>
		public int[] BonusLoot = new int[Player.RESOURCE_COUNT];

		public int getCurrentBonusLoot(int resource)
		{
			return BonusLoot[resource];
		}

		/// <summary>
		/// The resources that an invasion of the player's base took, as the server reports it: the
		/// invasion's data lists them under "lr", plasma then credits.
		/// </summary>
		public static int[] getInvasionResourcesLost(Player player, Dictionary<string, object> invasionData)
		{
			int[] lost = new int[Player.RESOURCE_INFLUENCE];
			List<object> looted = invasionData.ContainsKey("lr") ? invasionData["lr"] as List<object> : null;
			for (int i = 0; looted != null && i < lost.Length && i < looted.Count; ++i)
			{
				lost[i] = System.Convert.ToInt32(looted[i]);
			}
			return lost;
		}
	}
}
