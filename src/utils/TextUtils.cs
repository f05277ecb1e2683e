using System.Globalization;
using UnityEngine;
using world;

namespace utils
{
	public class TextUtils
	{
		/// <summary>
		/// The colour of a cost or requirement the player cannot meet.
		/// </summary>
		public static readonly Color INVALID_COLOR = new Color(1f, 0.25f, 0.25f, 1f);

		/// <summary>
		/// The value with the given number of decimal places; with trim, trailing zeros (and a
		/// trailing point) are dropped: 2.50 reads "2.5", 3.00 reads "3".
		/// </summary>
		public static string DecimalPlaces(float value, int places = 1, bool trim = false)
		{
			string text = value.ToString("F" + places, CultureInfo.InvariantCulture);
			if (trim && text.Contains("."))
			{
				text = text.TrimEnd('0').TrimEnd('.');
			}
			return text;
		}

		/// <summary>
		/// Whether every character of the text is white space (true for an empty text).
		/// </summary>
		public static bool isAllWhiteSpace(string text)
		{
			return text.Trim().Length == 0;
		}

		/// <summary>
		/// The localized name of a resource (-1 XP, 0 plasma, 1 credits, 2 influence, ...).
		/// </summary>
		public static string getResourceName(int resource)
		{
			return Localizer.lookup("ui", "resource_" + resource);
		}

		/// <summary>
		/// An amount of a resource (-1 XP, 0 plasma, 1 credits, ...) as the labels show it, in whole units.
		/// </summary>
		public static string getResourceString(int resource, float amount)
		{
			return Localizer.formatNumber((int)amount);
		}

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
