/*
 * Keeps active boosts as a dictionary from key to expiry server time, where the key is the
 * template id, or "id:n" for repair boosts carrying a numeric repair id. Merit and XP boosts are
 * one per category: add reads the running one's end time, removes it and stacks the new duration
 * onto it. updateTimers drops expired entries, reports them through rpc.Boosts.remove and releases
 * expired repair boosts from the home player's mech data. The repair queries scan the dictionary
 * and match on the parsed id suffix.
 */
using U = UnityEngine;
using System.Collections.Generic;
using utils;
using settings;

namespace world
{
	public class BoostData
	{
		public const string STATS_NAME = "n";
		public const string STATS_TIME = "t";
		public const string STATS_SPEED = "s";

		/// <summary>
		/// Values are read with Convert.ToInt64 as expiry times; load swaps in the caller's
		/// dictionary object itself, and save hands back that same object.
		/// </summary>
		private Dictionary<string, object> m_data;

		public BoostData()
		{
			m_data = new Dictionary<string, object>();
		}

		public void load(object data)
		{
			m_data = (Dictionary<string, object>)data;
		}

		public object save()
		{
			return m_data;
		}


		public int add(string type)
		{
			int repairId = 0;
			long endTime = 0;

			BoostTemplate template = BoostTemplate.BoostTemplates[type];

			if (template.MeritBonus != 0)
			{
				// The end time has to be read before removal, or it would be lost. Example:
				// running merit boost ends at 1000, server time 900, Duration 50 gives 1050; had
				// it ended at 800, the result is 950.
				endTime = getMeritEndTime();
				removeMeritBoosts();
			}
			else if (template.XPBonus != 0)
			{
				endTime = getXPEndTime();
				removeXpBoosts();
			}
			else if (template.RepairBonus != 0)
			{
				// Repair boosts can run side by side, so each gets a unique key; with "r:1" and
				// "r:3" present, nextRepairId gives 4 and the key becomes "r:4".
				repairId = nextRepairId();
				type += ":";
				type += repairId;
			}

			long serverTime = TimeUtils.getServerTime();
			if (endTime > 0 && endTime > serverTime)
			{
				m_data[type] = endTime + template.Duration;
			}
			else
			{
				m_data[type] = serverTime + template.Duration;
			}

			return repairId;
		}

		public void updateTimers()
		{
			if (m_data.Count > 0)
			{
				long serverTime = TimeUtils.getServerTime();
				// Keys are gathered first and removed after the loop, since removing from a
				// Dictionary while enumerating it throws InvalidOperationException.
				List<string> expiredBoost = new List<string>();
				foreach (KeyValuePair<string, object> kvp in m_data)
				{
					long dataTime = System.Convert.ToInt64(kvp.Value);
					if (serverTime > dataTime)
					{
						expiredBoost.Add(kvp.Key);
						BoostTemplate template = getTemplate(kvp.Key);
						if (template.RepairBonus != 0)
						{
							int repairId = getId(kvp.Key);
							Player player = Player.getPlayer(UserSerialization.ELocation.Home);
							player.MechData.removeRepairBoost(repairId);
						}
					}
				}

				if (expiredBoost.Count > 0)
				{
					// something expired, update server
					rpc.Boosts.remove(expiredBoost.ToArray());
				}

				foreach (string item in expiredBoost)
				{
					m_data.Remove(item);
				}
			}
		}

		/// <summary>
		/// Matches by category (merit, XP or repair), not by exact template, returning the
		/// remaining time of the first active boost sharing a category with the given template, or
		/// 0.
		/// </summary>
		public long getRemainingTimeByTemplate(string id)
		{
			BoostTemplate template = BoostTemplate.BoostTemplates[id];
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate tmpl = getTemplate(kvp.Key);
				if (tmpl.MeritBonus != 0 && template.MeritBonus != 0)
				{
					return getRemainingTime(kvp.Value);
				}
				
				if (tmpl.XPBonus != 0 && template.XPBonus != 0)
				{
					return getRemainingTime(kvp.Value);
				}
				
				if (tmpl.RepairBonus != 0 && template.RepairBonus != 0)
				{
					return getRemainingTime(kvp.Value);
				}
			}
			return 0;
		}

		private long getRemainingTime(object data)
		{
			long serverTime = TimeUtils.getServerTime();
			long dataTime = System.Convert.ToInt64(data);
			
			long timeLeft = dataTime - serverTime;
			// Clamped so expired but not yet removed boosts report 0 rather than a negative time.
			if (timeLeft < 0)
			{
				timeLeft = 0;
			}
			return timeLeft;
		}

		private void removeMeritBoosts()
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.MeritBonus != 0)
				{
					// Removes the entry keyed by the template's Id and breaks at once, so the
					// enumerator is never advanced after the dictionary changes.
					if (m_data.ContainsKey(template.Id))
					{
						m_data.Remove(template.Id);
						break;
					}
				}
			}
		}

		private void removeXpBoosts()
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.XPBonus != 0)
				{
					if (m_data.ContainsKey(template.Id))
					{
						m_data.Remove(template.Id);
						break;
					}
				}
			}
		}
		
		private long getMeritEndTime()
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.MeritBonus != 0)
				{
					return System.Convert.ToInt64(kvp.Value);
				}
			}
			return 0;
		}

		private long getXPEndTime()
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.XPBonus != 0)
				{
					return System.Convert.ToInt64(kvp.Value);
				}
			}
			return 0;
		}
		
		private long getRepairEndTime()
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.RepairBonus != 0)
				{
					return System.Convert.ToInt64(kvp.Value);
				}
			}
			return 0;
		}

		public long getMeritRemainingTime()
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.MeritBonus != 0)
				{
					return getRemainingTime(kvp.Value);
				}
			}
			return 0;
		}

		public long getXPRemainingTime()
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.XPBonus != 0)
				{
					return getRemainingTime(kvp.Value);
				}
			}
			return 0;
		}

		public long getRepairRemainingTime(int repairId)
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				// Keys without a ":" give -1, so a positive repairId only ever matches repair
				// entries.
				int id = getId(kvp.Key);
				if (id == repairId)
				{
					return getRemainingTime(kvp.Value);
				}
			}
			return 0;
		}

		public int getRepairId(List<int> usedRepairs)
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				int id = getId(kvp.Key);
				// Returns the first repair id not already in usedRepairs, or 0 when none remains;
				// ids issued by add start at 1.
				if (id >= 0 && !usedRepairs.Contains(id))
				{
					return id;
				}
			}
			return 0;
		}
		
		public Dictionary<string, string> getRepairStats(int repairId)
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				int id = getId(kvp.Key);
				if (id == repairId)
				{
					Dictionary<string, string> stats = new Dictionary<string, string>();

					BoostTemplate template = getTemplate(kvp.Key);
					stats[STATS_NAME] = template.Name;
					stats[STATS_TIME] = TimeUtils.format(getRepairRemainingTime(repairId));

					// Example: a RepairBonus of 0.75 gives round((1 - 0.75) * 100) = 25, shown
					// through the genericPercent string.
					float percent = U.Mathf.Round((1 - template.RepairBonus) * 100);
					stats[STATS_SPEED] = Localizer.lookup("ui", "genericPercent", Localizer.sub("value", percent.ToString()));

					return stats;
				}
			}
			return null;
		}
		
		public string getRepairTemplate(int repairId, ref int lutIndex)
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				int id = getId(kvp.Key);
				if (id == repairId)
				{
					BoostTemplate template = getTemplate(kvp.Key);
					lutIndex = template.LUTIndex;
					return template.Template;
				}
			}
			return null;
		}


		public float getRepairBonus(int repairId)
		{
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				int id = getId(kvp.Key);
				if (id == repairId)
				{
					BoostTemplate template = getTemplate(kvp.Key);
					if (template.RepairBonus == 0)
					{
						Logger.Bomb("no repair bonus for repair id");
					}
					return template.RepairBonus;
				}
			}

			// 1.0 is returned when no entry carries this repair id.
			return 1.0f;
		}

		public bool validForAdd(string type)
		{
			// Expired boosts are cleared first so they do not block adding a new boost of the same
			// category.
			updateTimers();

			BoostTemplate boostTmpl = BoostTemplate.BoostTemplates[type];
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate tmpl = getTemplate(kvp.Key);
				if (tmpl.MeritBonus != 0 && boostTmpl.MeritBonus != 0)
				{
					return false;
				}

				if (tmpl.XPBonus != 0 && boostTmpl.XPBonus != 0)
				{
					return false;
				}

				if (tmpl.RepairBonus != 0 && boostTmpl.RepairBonus != 0)
				{
					return false;
				}
			}
			return true;
		}

		private int nextRepairId()
		{
			// Yields one more than the highest existing repair id, with 1 as the minimum; for
			// example "r:2" and "r:5" give 6.
			int repairId = 1;
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.RepairBonus != 0)
				{
					int index = kvp.Key.IndexOf(':');
					if (index >= 0)
					{
						int id = getId(kvp.Key);
						repairId = U.Mathf.Max(repairId, id + 1);
					}
				}
			}
			return repairId;
		}
		
		public int numRepairs()
		{
			int repairs = 0;
			foreach (KeyValuePair<string, object> kvp in m_data)
			{
				BoostTemplate template = getTemplate(kvp.Key);
				if (template.RepairBonus != 0)
				{
					repairs++;
				}
			}
			return repairs;
		}


		private BoostTemplate getTemplate(string key)
		{
			// Strips the ":n" repair suffix so "r:4" looks up template "r"; an unknown template
			// key throws KeyNotFoundException.
			int index = key.IndexOf(':');
			if (index >= 0)
			{
				key = key.Remove(index);
			}
			return BoostTemplate.BoostTemplates[key];
		}

		private int getId(string key)
		{
			// "r:4" gives 4, a key without ":" gives -1, and a non-numeric suffix makes int.Parse
			// throw.
			string[] split = key.Split(':');
			if (split.Length >= 2)
			{
				int id = int.Parse(split[1]);
				return id;
			}
			return -1;
		}
	}
}
