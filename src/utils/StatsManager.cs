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
	}
}
