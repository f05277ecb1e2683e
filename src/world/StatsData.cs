using System;
using System.Collections.Generic;

namespace world
{
	/// <summary>
	/// The player's lifetime statistics, kept in the player blob under "st" (Player.PLAYER_STATS)
	/// as statistic name -> count.
	/// </summary>
	public class StatsData
	{
		private Dictionary<string, object> m_stats = new Dictionary<string, object>();

		public StatsData(object blob)
		{
			if (blob is Dictionary<string, object>)
			{
				m_stats = (Dictionary<string, object>)blob;
			}
		}

		public object save()
		{
			return m_stats;
		}
	}
}
