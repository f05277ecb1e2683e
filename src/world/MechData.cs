using System;
using System.Collections.Generic;

using settings;
using utils;
using UI;

namespace world
{
	/// <summary>
	/// The player's mechs as the player blob keeps them under "md" (Player.PLAYER_MECH_DATA), with
	/// the last mech id handed out under "id" (Player.PLAYER_MECH_ID):
	///   "m":  mech id -> { "t": template, "d": damage, "l": loadout, "s": slot levels, "c": certificates,
	///         "ut": upgrade start time, "up": upgrade pending, "rs"/"re": repair start and end time,
	///         "ra": auto repair, "rb": repair boost id, "pc": power cell recharge end times }
	///   "o":  the combat order (mech ids), "ro": the reinforcement order.
	/// Loadouts map the component type index (as a string) to a component template id. Times are
	/// server times in seconds.
	/// </summary>
	public class MechData
	{
		public enum ECompleteType
		{
			Complete,		// the repair timer ran out
			Skip,			// the repair was paid to finish now
			Expire			// the repair ended because its repair drone expired
		}

		private const string MECHS = "m";
		private const string ORDER = "o";
		private const string REINFORCEMENT_ORDER = "ro";

		private const string TEMPLATE = "t";
		private const string DAMAGE = "d";
		private const string LOADOUT = "l";
		private const string SLOT_LEVELS = "s";
		private const string CERTIFICATES = "c";
		private const string UPGRADE_TIME = "ut";
		private const string UPGRADE_PENDING = "up";
		private const string REPAIR_START = "rs";
		private const string REPAIR_END = "re";
		private const string REPAIR_AUTO = "ra";
		private const string REPAIR_BOOST = "rb";
		private const string POWER_CELLS = "pc";

		private Player m_player;
		private Dictionary<string, object> m_mechs;
		private List<object> m_order;
		private List<object> m_reinforcementOrder;
		private int m_lastId;
		private Dictionary<string, Mech> m_cache = new Dictionary<string, Mech>();

		public MechData(Player player, Dictionary<string, object> playerBlob)
		{
			m_player = player;
			m_mechs = new Dictionary<string, object>();
			m_order = new List<object>();
			m_reinforcementOrder = new List<object>();

			if (playerBlob != null)
			{
				m_lastId = SettingsReader.getPossibleInt(playerBlob, Player.PLAYER_MECH_ID);

				Dictionary<string, object> data = playerBlob.ContainsKey(Player.PLAYER_MECH_DATA) ? playerBlob[Player.PLAYER_MECH_DATA] as Dictionary<string, object> : null;
				if (data != null)
				{
					if (data.ContainsKey(MECHS))
					{
						m_mechs = (Dictionary<string, object>)data[MECHS];
					}
					if (data.ContainsKey(ORDER))
					{
						m_order = (List<object>)data[ORDER];
					}
					if (data.ContainsKey(REINFORCEMENT_ORDER))
					{
						m_reinforcementOrder = (List<object>)data[REINFORCEMENT_ORDER];
					}
				}
			}
		}

		public void save(Dictionary<string, object> playerBlob)
		{
			playerBlob[Player.PLAYER_MECH_ID] = m_lastId;
			playerBlob[Player.PLAYER_MECH_DATA] = new Dictionary<string, object>
			{
				{ MECHS, m_mechs },
				{ ORDER, m_order },
				{ REINFORCEMENT_ORDER, m_reinforcementOrder }
			};
		}

		/********************************************************************************/
		/***			MECHS																***/
		/********************************************************************************/

		/// <summary>
		/// Adds a mech of the template to the home player with the given loadout (component ids by
		/// type index) and tells the server of the purchase unless clientOnly.
		/// </summary>
		public static string addNewMech(string templateId, string[] loadout, bool bundle, bool clientOnly)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			string mechId = player.MechData.add(templateId, loadout);

			if (!clientOnly)
			{
				rpc.Mechs.buy(templateId, bundle, player.resources());
			}

			return mechId;
		}

		public string add(string templateId, string[] loadout)
		{
			MechTemplate template = MechTemplate.getTemplate(templateId);

			++m_lastId;
			string mechId = m_lastId.ToString();

			Dictionary<string, object> mech = new Dictionary<string, object>();
			mech[TEMPLATE] = templateId;
			mech[DAMAGE] = 0f;

			Dictionary<string, object> equipped = new Dictionary<string, object>();
			string[] components = loadout != null ? loadout : template.Loadout;
			if (components != null)
			{
				foreach (string componentId in components)
				{
					if (!string.IsNullOrEmpty(componentId) && ComponentTemplate.ComponentTemplates.ContainsKey(componentId))
					{
						int index = Player.getComponentTypeIndex(ComponentTemplate.ComponentTemplates[componentId].Type);
						equipped[index.ToString()] = componentId;
					}
				}
			}
			mech[LOADOUT] = equipped;

			m_mechs[mechId] = mech;

			return mechId;
		}

		public bool remove(string mechId)
		{
			m_cache.Remove(mechId);
			m_order.Remove(mechId);
			m_reinforcementOrder.Remove(mechId);

			return m_mechs.Remove(mechId);
		}

		public int totalMechs()
		{
			return m_mechs.Count;
		}

		public bool hasMech(MechTemplate template)
		{
			return getHighestLevel(template) > 0;
		}

		/// <summary>
		/// The same Mech object is handed out for an id each time, its template and damage refreshed
		/// from the data. A null or unknown id gives null.
		/// </summary>
		public Mech getMech(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data == null)
			{
				return null;
			}

			Mech mech;
			if (!m_cache.TryGetValue(mechId, out mech))
			{
				mech = new Mech();
				mech.Id = mechId;
				m_cache[mechId] = mech;
			}
			mech.Template = MechTemplate.getTemplate(data[TEMPLATE].ToString());
			mech.Damage = getDamage(mechId);

			return mech;
		}

		/// <summary>
		/// Mechs in id order: the first mech bought comes first.
		/// </summary>
		private List<string> mechIds()
		{
			List<string> ids = new List<string>(m_mechs.Keys);
			ids.Sort(delegate(string a, string b)
			{
				int ia, ib;
				if (int.TryParse(a, out ia) && int.TryParse(b, out ib))
				{
					return ia - ib;
				}
				return string.CompareOrdinal(a, b);
			});
			return ids;
		}

		public Mech getFirstMech()
		{
			foreach (string id in mechIds())
			{
				return getMech(id);
			}
			return null;
		}

		public List<Mech> getAvailableMechs(bool allowRepairing, bool allowDead)
		{
			List<Mech> result = new List<Mech>();

			foreach (string id in mechIds())
			{
				if (!allowRepairing && isRepairing(id))
				{
					continue;
				}
				if (!allowDead && getDamagePercent(id) >= 1f)
				{
					continue;
				}
				result.Add(getMech(id));
			}

			return result;
		}

		public string getMechWithTemplate(string templateId)
		{
			foreach (string id in mechIds())
			{
				if (getData(id)[TEMPLATE].ToString() == templateId)
				{
					return id;
				}
			}
			return null;
		}

		/// <summary>
		/// Position of the mech among the player's mechs of the same line (same root template), in
		/// the order they were bought.
		/// </summary>
		public int getTemplateIndex(string mechId)
		{
			string root = UpgradeMatrix.getRoot(getData(mechId)[TEMPLATE].ToString());
			int index = 0;
			foreach (string id in mechIds())
			{
				if (id == mechId)
				{
					break;
				}
				if (UpgradeMatrix.getRoot(getData(id)[TEMPLATE].ToString()) == root)
				{
					++index;
				}
			}
			return index;
		}

		/// <summary>
		/// Highest level among the mechs of the template's line; any line when template is null.
		/// 0 when none is owned.
		/// </summary>
		public int getHighestLevel(MechTemplate template)
		{
			string root = template != null ? UpgradeMatrix.getRoot(template.Id) : null;
			int highest = 0;
			foreach (KeyValuePair<string, object> kvp in m_mechs)
			{
				string templateId = ((Dictionary<string, object>)kvp.Value)[TEMPLATE].ToString();
				if (root == null || UpgradeMatrix.getRoot(templateId) == root)
				{
					highest = Math.Max(highest, UpgradeMatrix.getLevel(templateId));
				}
			}
			return highest;
		}

		public void setTemplate(string mechId, string templateId)
		{
			getData(mechId)[TEMPLATE] = templateId;
		}

		/// <summary>
		/// Hangar slots are inventory items (Settings.Hangars); each one owned holds a mech.
		/// </summary>
		public int getMechSlots()
		{
			int slots = 0;
			if (Settings.Hangars != null)
			{
				foreach (string hangar in Settings.Hangars)
				{
					if (m_player.inventoryCount(hangar) > 0)
					{
						++slots;
					}
				}
			}
			return slots;
		}

		/********************************************************************************/
		/***			ORDER																***/
		/********************************************************************************/
		public List<object> getOrder(bool reinforcement)
		{
			return reinforcement ? m_reinforcementOrder : m_order;
		}

		public void setOrder(List<object> order)
		{
			setOrder(order, false);
		}

		public void setOrder(List<object> order, bool reinforcement)
		{
			if (reinforcement)
			{
				m_reinforcementOrder = new List<object>(order);
			}
			else
			{
				m_order = new List<object>(order);
			}
		}

		/********************************************************************************/
		/***			LOADOUT																***/
		/********************************************************************************/
		public Dictionary<string, object> getLoadout(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data == null)
			{
				return null;
			}
			if (!data.ContainsKey(LOADOUT))
			{
				data[LOADOUT] = new Dictionary<string, object>();
			}
			return (Dictionary<string, object>)data[LOADOUT];
		}

		/// <summary>
		/// Puts the component in the slot of type index; a null component empties the slot.
		/// </summary>
		public void setLoadout(string mechId, int index, string componentId)
		{
			Dictionary<string, object> loadout = getLoadout(mechId);
			if (componentId == null)
			{
				loadout.Remove(index.ToString());
			}
			else
			{
				loadout[index.ToString()] = componentId;
			}
		}

		/// <summary>
		/// Slot levels start at 1 and rise through research.
		/// </summary>
		public int getComponentSlotLevel(string mechId, int index)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data != null && data.ContainsKey(SLOT_LEVELS))
			{
				Dictionary<string, object> levels = (Dictionary<string, object>)data[SLOT_LEVELS];
				if (levels.ContainsKey(index.ToString()))
				{
					return Convert.ToInt32(levels[index.ToString()]);
				}
			}
			return 1;
		}

		public void setComponentSlotLevel(string mechId, int index, int level)
		{
			Dictionary<string, object> data = getData(mechId);
			if (!data.ContainsKey(SLOT_LEVELS))
			{
				data[SLOT_LEVELS] = new Dictionary<string, object>();
			}
			((Dictionary<string, object>)data[SLOT_LEVELS])[index.ToString()] = level;
		}

		public int getHighestComponentSlotLevel(int index)
		{
			int highest = 0;
			foreach (string id in m_mechs.Keys)
			{
				highest = Math.Max(highest, getComponentSlotLevel(id, index));
			}
			return highest;
		}

		public bool hasCertificate(string mechId, string certType)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data != null && data.ContainsKey(CERTIFICATES))
			{
				return ((List<object>)data[CERTIFICATES]).Contains(certType);
			}
			return false;
		}

		public void addCertificate(string mechId, string certType)
		{
			Dictionary<string, object> data = getData(mechId);
			if (!data.ContainsKey(CERTIFICATES))
			{
				data[CERTIFICATES] = new List<object>();
			}
			((List<object>)data[CERTIFICATES]).Add(certType);
		}

		/// <summary>
		/// The first mech that can take the component: not locked out by certificates, and whose
		/// slot level, raised by level, reaches the component's required slot level.
		/// </summary>
		public string getMatch(ComponentTemplate template, int level)
		{
			foreach (string id in mechIds())
			{
				if (matches(id, template, level))
				{
					return id;
				}
			}
			return null;
		}

		public int numMatches(ComponentTemplate template, int level)
		{
			int count = 0;
			foreach (string id in m_mechs.Keys)
			{
				if (matches(id, template, level))
				{
					++count;
				}
			}
			return count;
		}

		private bool matches(string mechId, ComponentTemplate template, int level)
		{
			if (template.isCertLocked(mechId))
			{
				return false;
			}
			int slotLevel = getComponentSlotLevel(mechId, Player.getComponentTypeIndex(template.Type));
			return slotLevel + level >= template.RequiredSlotLevel;
		}

		/********************************************************************************/
		/***			DAMAGE AND REPAIR													***/
		/********************************************************************************/
		public float getDamage(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data == null || !data.ContainsKey(DAMAGE))
			{
				return 0f;
			}
			return Convert.ToSingle(data[DAMAGE]);
		}

		public void setDamage(string mechId, float damage)
		{
			getData(mechId)[DAMAGE] = Math.Max(0f, damage);
			if (m_cache.ContainsKey(mechId))
			{
				m_cache[mechId].Damage = getDamage(mechId);
			}
		}

		/// <summary>
		/// 0 for an undamaged mech, 1 for a destroyed one.
		/// </summary>
		public float getDamagePercent(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data == null)
			{
				return 0f;
			}
			int health = MechTemplate.getTemplate(data[TEMPLATE].ToString()).BaseHealth;
			if (health <= 0)
			{
				return 0f;
			}
			return UnityEngine.Mathf.Clamp01(getDamage(mechId) / health);
		}

		public float getHealthPercent(string mechId)
		{
			return 1f - getDamagePercent(mechId);
		}

		/// <summary>
		/// Health of the whole hangar: the health left over the health of all mechs, 1 with no mech.
		/// </summary>
		public float getTotalHealthPercent()
		{
			float total = 0f;
			float left = 0f;
			foreach (string id in m_mechs.Keys)
			{
				int health = MechTemplate.getTemplate(getData(id)[TEMPLATE].ToString()).BaseHealth;
				total += health;
				left += health * getHealthPercent(id);
			}
			return total > 0f ? left / total : 1f;
		}

		/// <summary>
		/// What repairing the mech's damage costs, per resource, from its template: RepairCostsPerHealth
		/// for each point of health lost plus RepairCostsPerPercentage for each percent of its health
		/// lost, rounded up.
		/// </summary>
		public int[] getRepairCost(string mechId)
		{
			int[] cost = new int[Player.RESOURCE_COUNT];
			Dictionary<string, object> data = getData(mechId);
			if (data == null)
			{
				return cost;
			}

			MechTemplate template = MechTemplate.getTemplate(data[TEMPLATE].ToString());
			float damage = getDamage(mechId);
			float percent = getDamagePercent(mechId) * 100f;
			for (int i = 0; i < cost.Length; ++i)
			{
				float amount = 0f;
				if (template.RepairCostsPerHealth != null && i < template.RepairCostsPerHealth.Length)
				{
					amount += template.RepairCostsPerHealth[i] * damage;
				}
				if (template.RepairCostsPerPercentage != null && i < template.RepairCostsPerPercentage.Length)
				{
					amount += template.RepairCostsPerPercentage[i] * percent;
				}
				cost[i] = UnityEngine.Mathf.CeilToInt(amount);
			}
			return cost;
		}

		public bool isRepairing(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			return data != null && data.ContainsKey(REPAIR_END);
		}

		/// <summary>
		/// Starts the repair: it runs for the mech's repair time (its template's, sped up by a repair
		/// drone) from now.
		/// </summary>
		public long startRepair(string mechId, bool auto)
		{
			Mech mech = getMech(mechId);
			long start = TimeUtils.getServerTime();
			Dictionary<string, object> data = getData(mechId);
			data[REPAIR_START] = start;
			data[REPAIR_END] = start + mech.repairTime();
			data[REPAIR_AUTO] = auto;
			return start;
		}

		/// <summary>
		/// Seconds left on the repair and the share of it done (0 to 1); 0 when not repairing.
		/// </summary>
		public long getRemainingRepairTime(string mechId, ref float percent)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data == null || !data.ContainsKey(REPAIR_END))
			{
				percent = 1f;
				return 0;
			}
			long start = Convert.ToInt64(data[REPAIR_START]);
			long end = Convert.ToInt64(data[REPAIR_END]);
			long remaining = Math.Max(0, end - TimeUtils.getServerTime());
			percent = end > start ? 1f - (float)remaining / (end - start) : 1f;
			return remaining;
		}

		/// <summary>
		/// Ends the repair: the mech is whole again.
		/// </summary>
		public void completeRepair(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			data.Remove(REPAIR_START);
			data.Remove(REPAIR_END);
			data.Remove(REPAIR_AUTO);
			setDamage(mechId, 0f);
		}

		/// <summary>
		/// Finishes every repair whose time has run out, on the client and on the server. True when
		/// one finished.
		/// </summary>
		public bool updateRepairs()
		{
			bool completed = false;
			long now = TimeUtils.getServerTime();
			foreach (string id in mechIds())
			{
				Dictionary<string, object> data = getData(id);
				if (data.ContainsKey(REPAIR_END) && Convert.ToInt64(data[REPAIR_END]) <= now)
				{
					bool auto = data.ContainsKey(REPAIR_AUTO) && Convert.ToBoolean(data[REPAIR_AUTO]);
					completeRepair(id);
					rpc.Mechs.completeRepair(id, now, auto);
					completed = true;

					if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnMechRepairComplete != null)
					{
						UIDispatcher.Instance.OnMechRepairComplete(id, ECompleteType.Complete);
					}
				}
			}
			return completed;
		}

		public int getRepairBoostId(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data == null || !data.ContainsKey(REPAIR_BOOST))
			{
				return 0;
			}
			return Convert.ToInt32(data[REPAIR_BOOST]);
		}

		public void setRepairBoostId(string mechId, int repairId)
		{
			getData(mechId)[REPAIR_BOOST] = repairId;
		}

		/// <summary>
		/// The factor on the repair time: the repair drone's bonus, 1 without one.
		/// </summary>
		public float getRepairBoost(string mechId)
		{
			int repairId = getRepairBoostId(mechId);
			if (repairId == 0)
			{
				return 1f;
			}
			return m_player.Boosts.getRepairBonus(repairId);
		}

		/// <summary>
		/// The repair drone's name ("n"), time left ("t") and speed ("s"); null without one.
		/// </summary>
		public Dictionary<string, string> getRepairStats(string mechId)
		{
			int repairId = getRepairBoostId(mechId);
			if (repairId == 0)
			{
				return null;
			}
			return m_player.Boosts.getRepairStats(repairId);
		}

		/// <summary>
		/// The repair drone has expired: the mech loses it, and an auto repair it was running ends.
		/// </summary>
		public void removeRepairBoost(int repairId)
		{
			foreach (string id in mechIds())
			{
				if (getRepairBoostId(id) != repairId)
				{
					continue;
				}

				Dictionary<string, object> data = getData(id);
				data.Remove(REPAIR_BOOST);

				if (data.ContainsKey(REPAIR_AUTO) && Convert.ToBoolean(data[REPAIR_AUTO]))
				{
					data.Remove(REPAIR_START);
					data.Remove(REPAIR_END);
					data.Remove(REPAIR_AUTO);

					if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnMechRepairComplete != null)
					{
						UIDispatcher.Instance.OnMechRepairComplete(id, ECompleteType.Expire);
					}
				}

				if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnRepairDroneRemoved != null)
				{
					UIDispatcher.Instance.OnRepairDroneRemoved(id);
				}
			}
		}

		/// <summary>
		/// A mech with a repair drone repairs itself for free: a damaged mech that is not repairing
		/// yet starts (and the server is told when notifyServer).
		/// </summary>
		public void updateAutoRepairs(string mechId, bool notifyServer)
		{
			int repairId = getRepairBoostId(mechId);
			if (repairId == 0 || isRepairing(mechId) || getDamage(mechId) <= 0f)
			{
				return;
			}

			long time = startRepair(mechId, true);

			if (notifyServer)
			{
				rpc.Mechs.startRepair(mechId, m_player.resources(), null, time, true, repairId, null);
			}

			if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnMechStartRepair != null)
			{
				UIDispatcher.Instance.OnMechStartRepair(mechId);
			}
		}

		/********************************************************************************/
		/***			UPGRADE																***/
		/********************************************************************************/
		public void setUpgradeTime(string mechId, long time)
		{
			getData(mechId)[UPGRADE_TIME] = time;
		}

		public bool isUpgrading(Mech mech)
		{
			Dictionary<string, object> data = getData(mech.Id);
			return data != null && data.ContainsKey(UPGRADE_TIME);
		}

		/// <summary>
		/// The upgrade runs for the next template's UpgradeTime from its start. Returns the seconds
		/// left; remaining gets the share still to go (1 at the start, 0 when done).
		/// </summary>
		public long getRemainingUpgradeTime(Mech mech, out float remaining)
		{
			Dictionary<string, object> data = getData(mech.Id);
			if (data == null || !data.ContainsKey(UPGRADE_TIME))
			{
				remaining = 0f;
				return 0;
			}

			long duration = upgradeDuration(data);
			long end = Convert.ToInt64(data[UPGRADE_TIME]) + duration;
			long left = Math.Max(0, end - TimeUtils.getServerTime());
			remaining = duration > 0 ? (float)left / duration : 0f;
			return left;
		}

		private long upgradeDuration(Dictionary<string, object> data)
		{
			string next = UpgradeMatrix.getNext(data[TEMPLATE].ToString());
			if (next == null || !MechTemplate.Templates.ContainsKey(next))
			{
				return 0;
			}
			return MechTemplate.Templates[next].UpgradeTime;
		}

		/// <summary>
		/// Upgrades whose time has run out turn the mech into the next template and leave the
		/// level-up screen pending.
		/// </summary>
		public void updateUpgradeTimers()
		{
			long now = TimeUtils.getServerTime();
			foreach (string id in mechIds())
			{
				Dictionary<string, object> data = getData(id);
				if (!data.ContainsKey(UPGRADE_TIME))
				{
					continue;
				}
				if (Convert.ToInt64(data[UPGRADE_TIME]) + upgradeDuration(data) > now)
				{
					continue;
				}
				completeUpgrade(id, now, false);
			}
		}

		/// <summary>
		/// The mech becomes its next template, with the level-up screen pending; skip tells the
		/// server that the upgrade was finished early, for the influence already taken on this side,
		/// and drops the upgrade's reminder, which was scheduled for the end of its time.
		/// </summary>
		public void completeUpgrade(string mechId, long now, bool skip)
		{
			Dictionary<string, object> data = getData(mechId);
			string next = UpgradeMatrix.getNext(data[TEMPLATE].ToString());
			if (next != null)
			{
				data[TEMPLATE] = next;
			}
			data.Remove(UPGRADE_TIME);
			data[UPGRADE_PENDING] = true;

			rpc.Mechs.completeUpgrade(mechId, m_player.resources(), now, skip);
			if (skip)
			{
				Platform.NotificationsManager.RemoveLocalNotification(Platform.NotificationsManager.getKey((int)Platform.NotificationsManager.NotificationType.MechUpgraded, mechId, 0));
			}

			if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnMechUpgradeComplete != null)
			{
				UIDispatcher.Instance.OnMechUpgradeComplete(getMech(mechId));
			}
		}

		public bool hasUpgradePending(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			return data != null && data.ContainsKey(UPGRADE_PENDING) && Convert.ToBoolean(data[UPGRADE_PENDING]);
		}

		public void setUpgradePending(string mechId, bool pending)
		{
			Dictionary<string, object> data = getData(mechId);
			if (pending)
			{
				data[UPGRADE_PENDING] = true;
			}
			else
			{
				data.Remove(UPGRADE_PENDING);
			}
		}

		/********************************************************************************/
		/***			POWER CELLS															***/
		/********************************************************************************/
		/// <summary>
		/// Each mech holds Settings.MechMaxCells cells. A spent cell recharges after the ones spent
		/// before it, so the list holds the end times of the cells still charging, in order. A mech
		/// the player does not hold (a challenge's lent mech) has all its cells.
		/// </summary>
		private List<object> powerCells(string mechId)
		{
			Dictionary<string, object> data = getData(mechId);
			if (data == null)
			{
				return new List<object>();
			}
			if (!data.ContainsKey(POWER_CELLS))
			{
				data[POWER_CELLS] = new List<object>();
			}
			return (List<object>)data[POWER_CELLS];
		}

		public long powerCellRechargeTime(string mechId)
		{
			return MechTemplate.getTemplate(getData(mechId)[TEMPLATE].ToString()).PowerCellRechargeTime;
		}

		/// <summary>
		/// The charged cells of the mech; update first brings the timers up to date.
		/// </summary>
		public int numActivePowerCells(string mechId, bool update)
		{
			if (update)
			{
				updatePowerCellTimers();
			}
			return Math.Max(0, Settings.MechMaxCells - powerCells(mechId).Count);
		}

		/// <summary>
		/// One time per cell, 0 for a charged one, else the seconds until it is charged.
		/// </summary>
		public void remainingPowerCellRechargeTimes(string mechId, List<long> times)
		{
			long now = TimeUtils.getServerTime();
			List<object> charging = powerCells(mechId);
			for (int i = 0; i < Settings.MechMaxCells; ++i)
			{
				int c = i - (Settings.MechMaxCells - charging.Count);
				times.Add(c >= 0 ? Math.Max(0, Convert.ToInt64(charging[c]) - now) : 0);
			}
		}

		/// <summary>
		/// Takes a charged cell from the mech; its recharge starts once the cells before it are done.
		/// A lent mech's cells are not the player's to spend.
		/// </summary>
		public void usePowerCell(string mechId)
		{
			List<object> charging = powerCells(mechId);
			if (getData(mechId) == null || charging.Count >= Settings.MechMaxCells)
			{
				return;
			}
			long start = TimeUtils.getServerTime();
			if (charging.Count > 0)
			{
				start = Math.Max(start, Convert.ToInt64(charging[charging.Count - 1]));
			}
			charging.Add(start + powerCellRechargeTime(mechId));
		}

		public void updatePowerCellTimers()
		{
			long now = TimeUtils.getServerTime();
			foreach (string id in mechIds())
			{
				List<object> charging = powerCells(id);
				int before = charging.Count;
				charging.RemoveAll(delegate(object t) { return Convert.ToInt64(t) <= now; });

				if (charging.Count != before && UIDispatcher.Instance != null && UIDispatcher.Instance.OnMechPowerCellRechargeComplete != null)
				{
					UIDispatcher.Instance.OnMechPowerCellRechargeComplete(id);
				}
			}
		}

		/// <summary>
		/// Mechs without a charged cell each need one of the player's own power cells to fight.
		/// </summary>
		public int numGlobalPowerCellsToEnterCombat(List<Mech> mechs)
		{
			int needed = 0;
			if (mechs != null)
			{
				foreach (Mech mech in mechs)
				{
					if (mech != null && numActivePowerCells(mech.Id, true) == 0)
					{
						++needed;
					}
				}
			}
			return needed;
		}

		public void getPowerCellTracking(Dictionary<string, object> payload)
		{
			int active = 0;
			int charging = 0;
			foreach (string id in m_mechs.Keys)
			{
				int n = numActivePowerCells(id, false);
				active += n;
				charging += Settings.MechMaxCells - n;
			}
			payload["power_cells_active"] = active;
			payload["power_cells_charging"] = charging;
		}

		/********************************************************************************/
		private Dictionary<string, object> getData(string mechId)
		{
			if (mechId == null || !m_mechs.ContainsKey(mechId))
			{
				return null;
			}
			return (Dictionary<string, object>)m_mechs[mechId];
		}
	}
}
