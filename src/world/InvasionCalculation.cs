using System;
using System.Collections.Generic;

using settings;

namespace world
{
	/// <summary>
	/// Works an invasion of the player's base, as the inbox reports it, into the player: the
	/// resources it took (with the protected share kept), the defense rewards earned, and the losses
	/// recorded for the inbox to show.
	/// </summary>
	public static class InvasionCalculation
	{
		public static void ProcessInvasion(Player player, object message)
		{
			Dictionary<string, object> messageData = (Dictionary<string, object>)message;
			int transactionId = int.Parse(messageData["id"].ToString());
			Dictionary<string, object> invasionData = (Dictionary<string, object>)messageData["data"];

			int[] lost = combat.CombatResources.getInvasionResourcesLost(player, invasionData);
			// While the player loads, its base is not built yet: the level is the one its world holds.
			int level = meta.SessionStatus.CommandShipLevel >= 0 ? meta.SessionStatus.CommandShipLevel : commandShipLevel(UserSerialization.GetWorldBlob(UserSerialization.ELocation.Home));
			int[] amounts = player.removeResourcesFromInvasion(transactionId.ToString(), level, lost);

			// The inbox shows what was taken as positive amounts.
			int[] taken = new int[amounts.Length];
			for (int i = 0; i < amounts.Length; ++i)
			{
				taken[i] = -amounts[i];
			}
			if (player.InvasionData != null)
			{
				player.InvasionData.Set(transactionId.ToString(), taken);
			}

			player.defensiveRewards(invasionData, transactionId);
		}

		/// <summary>
		/// The level of the command ship in a base's world blob, as UnitFactory sets it when the base
		/// is built; 1 when the blob names none.
		/// </summary>
		public static int commandShipLevel(object worldBlob)
		{
			Dictionary<string, object> world = worldBlob as Dictionary<string, object>;
			foreach (object type in world != null && world.ContainsKey("t") ? (List<object>)world["t"] : new List<object>())
			{
				if (ObjectTemplate.getTemplate(type.ToString()) is CommandShipObjectTemplate)
				{
					return UpgradeMatrix.getLevel(type.ToString());
				}
			}
			return 1;
		}
	}
}
