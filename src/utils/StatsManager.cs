using System.Collections.Generic;
using UnityEngine;

namespace utils
{
	/// <summary>
	/// The analytics sink: keeps a running total for each named count and logs each one.
	/// </summary>
	public class StatsManager
	{
		static Dictionary<string, int> m_counts = new Dictionary<string, int>();

		public static void count(string name, int value)
		{
			int total;
			m_counts.TryGetValue(name, out total);
			m_counts[name] = total += value;
			Debug.Log("[Stats] " + name + " +" + value + " = " + total);
		}

		/// <summary>
		/// An init job that gave up, by its name.
		/// </summary>
		public static void init_failed(string job)
		{
			count("init_failed." + job, 1);
		}

		/// <summary>
		/// A purge of the caches; key tells what asked for it (null when nothing did).
		/// </summary>
		public static void cache_purge(string key)
		{
			count(key == null ? "cache_purge" : "cache_purge." + key, 1);
		}
		/// <summary>
		/// A step of the tutorial reached, by its name.
		/// </summary>
		public static void tutorial(string step)
		{
			count("tutorial." + step, 1);
		}

		/// <summary>
		/// A shop's screen shown or an item bought there: shop, action ("display", "purchase") and
		/// the item's id (null when the action has none).
		/// </summary>
		public static void shop(string shop, string action, string item)
		{
			count("shop." + shop + "." + action + (item == null ? "" : "." + item), 1);
		}

		/// <summary>
		/// An amount of a resource given to the player; context tells what gave it (null: no reason).
		/// </summary>
		public static void grant(int resource, int amount, string context)
		{
			count("grant." + resource + (context == null ? "" : "." + context), amount);
		}

		/// <summary>
		/// An in-app purchase that the server took: the quantity of the product, at the price in the
		/// currency; data is the store's receipt.
		/// </summary>
		public static void iap(int quantity, string productId, double price, string currencyCode, string data)
		{
			count("iap." + productId, quantity);
			Debug.Log("[Stats] iap " + productId + " " + price.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + currencyCode);
		}

		/// <summary>
		/// The player's profile as the session starts (tier, rank, locale, device, ...).
		/// </summary>
		public static void user(Dictionary<string, object> payload)
		{
			count("user", 1);
			foreach (KeyValuePair<string, object> entry in payload)
			{
				Debug.Log("[Stats] user." + entry.Key + " = " + entry.Value);
			}
		}

		/// <summary>
		/// The player's command rank went up to rank.
		/// </summary>
		public static void advance_command_rank(int rank)
		{
			count("advance_command_rank." + rank, 1);
		}
	}
}
