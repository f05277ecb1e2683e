using UnityEngine;
using world;

namespace utils
{
	public partial class TextUtils
	{
		/// <summary>
		/// A cost shown on a button: the label reads the amount, white when the player can pay it
		/// and in INVALID_COLOR when not.
		/// </summary>
		public static void setButtonLabel(GameObject parent, string name, string text, bool valid)
		{
			NGUIUtils.setLabel(parent, name, text, valid ? Color.white : INVALID_COLOR);
		}

		/// <summary>
		/// The amount of one resource of a cost (cost[resource]), checked against what the home
		/// player holds of it.
		/// </summary>
		public static void setResourceLabel(GameObject parent, int[] cost, int resource, string name)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			setButtonLabel(parent, name, getResourceString(resource, cost[resource]), player.getResource(resource) >= cost[resource]);
		}
	}
}
