/*
 * Holds the device player's data as separate parts and moves it between those parts and the player
 * blob, a string-keyed dictionary. init builds each part from its own key of the blob, then runs
 * the base init, then (when ProcessInbox) works the inbox and ends overdue upgrades. save writes
 * the parts back under the same keys, on top of the base's result. Inventory, mech, repair,
 * loadout and power-cell calls mostly go to MechData or the inventory dictionary. Changes the
 * player's screens show call updateUI, which raises UIDispatcher's OnUpdatePlayerUI.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using settings;
using utils;
using UI;
using combat;

namespace world
{
	/*****************************************************************************************/
	/***                        	 HOME PLAYER                                	           ***/
	/*****************************************************************************************/
	/// <summary>
	/// The player of this device: loads every part of its data from the player blob (the keys are
	/// Player's PLAYER_* constants) and saves it back in the same form.
	/// </summary>
	public class HomePlayer : Player
	{
		/// <summary>
		/// Every part except m_mechData reads one blob key in init and is written back under that
		/// key by save. m_mechData is given the whole blob, and save hands it the whole result
		/// dictionary.
		/// </summary>
		private MechData				m_mechData;
		private BubbleData				m_bubbleData;
		private StatsData				m_statsData;
		private PowersData				m_powersData;
		private ZoneWarData				m_zoneWar;
		private ObjectivesData			m_objectives;
		private RateGameData			m_rateGame;
		private RewardsData				m_rewards;
		private BoostData				m_boosts;
		private GiftData				m_gifts;
		private NewsData				m_newsData;
		private InvasionData			m_invasionData;
		private TierData				m_tier;
		private ResearchData			m_research;
		private TransactionData			m_transactions;
		private TutorialData			m_tutorialData;

		/// <summary>
		/// Item id to count. Values are objects, because they come straight from the blob, so reads
		/// go through Convert.ToInt32. An entry is dropped when its count falls to zero or below.
		/// </summary>
		private Dictionary<string, object> m_inventory;
		private List<object>			m_pendingAlliances;
		/// <summary>
		/// One item id waiting to be taken, or null. Like m_alliance, it is written by save only
		/// when it is not null.
		/// </summary>
		private string					m_pendingInventory;
		private string					m_alliance;
		private int						m_commandRank;
		private int						m_rating;
		private int						m_rankingPoints;
		private int						m_initialTargets;
		private bool					m_highMatchWeight;

		/********************************************************************************/
		public HomePlayer() : base()
		{
		}

		/// <summary>
		/// Whether loading works the inbox into the player (invasions, revenge, scouts). A player
		/// loaded only to be looked at leaves it alone.
		/// </summary>
		protected virtual bool ProcessInbox
		{
			get { return true; }
		}

		/********************************************************************************/
		protected override void init(object blob)
		{
			// A null or non-dictionary blob becomes an empty dictionary, so every part is built
			// from missing keys. base.init still receives the original blob.
			Dictionary<string, object> p = blob as Dictionary<string, object>;
			if (p == null)
			{
				p = new Dictionary<string, object>();
			}

			// The parts are made before the base init, whose updateUI may already read them.
			m_mechData = new MechData(this, p);
			// Bubble, boost and transaction parts are made empty and filled only when their key is
			// present. The other parts get null from part() for a missing key; GiftData, for one,
			// then keeps two empty lists.
			m_bubbleData = new BubbleData();
			if (p.ContainsKey(PLAYER_BUBBLE))
			{
				m_bubbleData.load(p[PLAYER_BUBBLE]);
			}
			m_boosts = new BoostData();
			if (p.ContainsKey(PLAYER_BOOSTS))
			{
				m_boosts.load(p[PLAYER_BOOSTS]);
			}
			m_transactions = new TransactionData();
			if (p.ContainsKey(PLAYER_INBOX))
			{
				// The transactions come from PLAYER_INBOX, and save writes them back there with
				// serialize().
				m_transactions.load(p[PLAYER_INBOX]);
			}
			m_statsData = new StatsData(part(p, PLAYER_STATS));
			m_powersData = new PowersData(part(p, PLAYER_POWERS));
			m_zoneWar = new ZoneWarData(part(p, PLAYER_ZONE_WAR));
			m_objectives = new ObjectivesData(this, part(p, PLAYER_OBJECTIVES));
			m_rateGame = new RateGameData(part(p, PLAYER_RATE_GAME));
			m_rewards = new RewardsData(part(p, PLAYER_REWARDS));
			m_gifts = new GiftData(part(p, PLAYER_GIFTS));
			m_newsData = new NewsData(part(p, PLAYER_NEWS_DATA));
			m_invasionData = new InvasionData(part(p, PLAYER_INVASION_DATA));
			m_tier = new TierData(part(p, PLAYER_TIER));
			m_research = new ResearchData(this, part(p, PLAYER_RESEARCH));
			m_tutorialData = new TutorialData(part(p, PLAYER_TUTORIAL));

			m_inventory = part(p, PLAYER_INVENTORY) as Dictionary<string, object>;
			if (m_inventory == null)
			{
				m_inventory = new Dictionary<string, object>();
			}
			m_pendingAlliances = part(p, PLAYER_PENDING_ALLIANCES) as List<object>;
			if (m_pendingAlliances == null)
			{
				m_pendingAlliances = new List<object>();
			}
			m_pendingInventory = getPossibleString(p, PLAYER_PENDING_INVENTORY);
			m_alliance = getPossibleString(p, PLAYER_ALLIANCE);
			// Any stored rank below 1, or a rank read as 0, becomes 1, so the command rank is
			// never below 1.
			m_commandRank = Math.Max(1, getPossibleInt(p, PLAYER_COMMAND_RANK));
			m_rating = getPossibleInt(p, PLAYER_RATING);
			m_rankingPoints = getPossibleInt(p, PLAYER_RANK_POINTS);
			m_highMatchWeight = getPossibleBool(p, PLAYER_MATCH_WEIGHT);

			// Each set bit is a tutorial battle not won yet; a new player has them all to win.
			if (p.ContainsKey(PLAYER_INITIAL_TARGETS))
			{
				m_initialTargets = getPossibleInt(p, PLAYER_INITIAL_TARGETS);
			}
			else if (!p.ContainsKey(PLAYER_POINTS) && Tutorial.InitialTargets != null)
			{
				// A blob without PLAYER_POINTS is taken as a new player. With 3 initial targets
				// the mask is (1 << 3) - 1 = 7, binary 111: three battles still to win.
				m_initialTargets = (1 << Tutorial.InitialTargets.Count) - 1;
			}

			if (p.ContainsKey(PLAYER_MERIT))
			{
				// MeritTemplate keeps its merit state statically, not in this object. save reads
				// it back with MeritTemplate.save(this).
				MeritTemplate.load(p[PLAYER_MERIT]);
			}

			// The base init runs after every part exists and before the inbox is worked.
			// updateFromInbox and the upgrade timers therefore see both the parts and the base's
			// state loaded.
			base.init(blob);

			if (ProcessInbox)
			{
				updateFromInbox(UserSerialization.ELocation.Home);
				// Upgrades whose time ran out while the game was closed end now, so the start's
				// level-up screen shows them.
				m_mechData.updateUpgradeTimers();
			}
		}

		/// <summary>
		/// Gives null for a missing key instead of the KeyNotFoundException the indexer would
		/// throw.
		/// </summary>
		private static object part(Dictionary<string, object> p, string key)
		{
			return p.ContainsKey(key) ? p[key] : null;
		}

		protected override Dictionary<string, object> save(bool clientOnly)
		{
			// The base fills the dictionary first, then every part is added whatever clientOnly
			// says; only the base receives that flag.
			Dictionary<string, object> result = base.save(clientOnly);

			m_mechData.save(result);
			// The inventory dictionary and the pending-alliance list are stored by reference.
			// Later changes to them show in a result that was already saved.
			result[PLAYER_INVENTORY] = m_inventory;
			result[PLAYER_BUBBLE] = m_bubbleData.save();
			result[PLAYER_BOOSTS] = m_boosts.save();
			result[PLAYER_INBOX] = m_transactions.serialize();
			result[PLAYER_STATS] = m_statsData.save();
			result[PLAYER_POWERS] = m_powersData.save();
			result[PLAYER_ZONE_WAR] = m_zoneWar.save();
			result[PLAYER_OBJECTIVES] = m_objectives.save();
			result[PLAYER_RATE_GAME] = m_rateGame.save();
			result[PLAYER_REWARDS] = m_rewards.save();
			result[PLAYER_GIFTS] = m_gifts.save();
			result[PLAYER_NEWS_DATA] = m_newsData.save();
			result[PLAYER_INVASION_DATA] = m_invasionData.save();
			result[PLAYER_TIER] = m_tier.save();
			result[PLAYER_RESEARCH] = m_research.save();
			result[PLAYER_TUTORIAL] = m_tutorialData.save();
			result[PLAYER_PENDING_ALLIANCES] = m_pendingAlliances;
			result[PLAYER_COMMAND_RANK] = m_commandRank;
			result[PLAYER_RATING] = m_rating;
			result[PLAYER_RANK_POINTS] = m_rankingPoints;
			result[PLAYER_INITIAL_TARGETS] = m_initialTargets;
			result[PLAYER_MATCH_WEIGHT] = m_highMatchWeight;
			result[PLAYER_MERIT] = MeritTemplate.save(this);
			if (m_alliance != null)
			{
				result[PLAYER_ALLIANCE] = m_alliance;
			}
			if (m_pendingInventory != null)
			{
				result[PLAYER_PENDING_INVENTORY] = m_pendingInventory;
			}

			return result;
		}

		protected override void updateUI()
		{
			// Does nothing when there is no dispatcher instance or no handler is attached.
			if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnUpdatePlayerUI != null)
			{
				UIDispatcher.Instance.OnUpdatePlayerUI();
			}
		}

		/********************************************************************************/
		/***			INVENTORY															***/
		/********************************************************************************/
		public override int inventoryCount(string item)
		{
			// A null item gives 0 here; Dictionary.ContainsKey would throw on a null key.
			if (item != null && m_inventory.ContainsKey(item))
			{
				return Convert.ToInt32(m_inventory[item]);
			}
			return 0;
		}

		public override void addToInventory(string item, int count)
		{
			// Adds to what is held: holding 2 and adding 3 stores 5.
			m_inventory[item] = inventoryCount(item) + count;
			updateUI();
		}

		public override void removeFromInventory(string item, int count)
		{
			// Never stores a count of zero or less. Holding 2 and removing 3 gives left = -1, so
			// the entry goes and inventoryCount reads 0.
			int left = inventoryCount(item) - count;
			if (left > 0)
			{
				m_inventory[item] = left;
			}
			else
			{
				m_inventory.Remove(item);
			}
			updateUI();
		}

		public override Dictionary<string, object> Inventory
		{
			get { return m_inventory; }
		}

		public override string PendingInventory
		{
			get { return m_pendingInventory; }
		}

		/// <summary>
		/// The item given to the player and waiting for them to take it goes to the inventory.
		/// </summary>
		public override void applyPendingInventory(string id)
		{
			// Only the id that is pending is applied; any other id changes nothing.
			if (m_pendingInventory == id)
			{
				m_pendingInventory = null;
				addToInventory(id, 1);
			}
		}

		public override int ownedHangarSlots()
		{
			return m_mechData.getMechSlots();
		}

		/// <summary>
		/// Mechs that can be sent to fight: one per owned hangar slot.
		/// </summary>
		public override int numLoadoutSlots()
		{
			// Capped by the mechs owned: 4 slots and 2 mechs give 2.
			return Math.Min(ownedHangarSlots(), m_mechData.totalMechs());
		}

		public override string getWallTemplate(string root)
		{
			return UpgradeMatrix.getWallTemplate(root, m_inventory);
		}

		/********************************************************************************/
		/***			MECHS																***/
		/********************************************************************************/
		public override MechData MechData
		{
			get { return m_mechData; }
		}

		public override string addNewMech(string mechTemplateId, string[] loadout)
		{
			string mechId = m_mechData.add(mechTemplateId, loadout);
			updateUI();
			return mechId;
		}

		public override bool removeMech(string mechId)
		{
			return m_mechData.remove(mechId);
		}

		public override List<Mech> getAvailableMechs(bool allowRepairing, bool allowDead)
		{
			return m_mechData.getAvailableMechs(allowRepairing, allowDead);
		}

		public override int numAvailableMechs()
		{
			return m_mechData.getAvailableMechs(false, false).Count;
		}

		public override float MechHealthPercentage(Mech mech)
		{
			return m_mechData.getHealthPercent(mech.Id);
		}

		public override string getMechTemplate(Mech mech)
		{
			return mech.Template.Id;
		}

		public override void mechDamaged(Mech mech, float max, float amount)
		{
			// Damage adds up: the new amount goes on top of the stored damage.
			m_mechData.setDamage(mech.Id, m_mechData.getDamage(mech.Id) + amount);
		}

		public override float getOverallMechHealthPercent()
		{
			return m_mechData.getTotalHealthPercent();
		}

		public override string getHealthStateName(Mech mech, bool state)
		{
			// With state false, a mech being repaired still shows its health name.
			if (state && isBeingRepaired(mech.Id))
			{
				return Localizer.lookup("ui", "repairing");
			}
			return Settings.getHealthStateName(MechHealthPercentage(mech));
		}

		public override string getHealthStateIcon(Mech mech)
		{
			return Settings.getHealthStateIcon(MechHealthPercentage(mech));
		}

		/// <summary>
		/// A mech can fight while its power cells allow it (or, without power cells, while it is
		/// not destroyed) and it is not being repaired.
		/// </summary>
		public override bool isPvpActive()
		{
			return m_mechData.getAvailableMechs(false, false).Count > 0;
		}

		/********************************************************************************/
		/***			REPAIR																***/
		/********************************************************************************/
		/// <summary>
		/// Pays the repair and starts it: it takes the mech's repair time. Without a cost given, the
		/// repair costs what the mech's template asks for its damage.
		/// </summary>
		public override void startRepair(Mech mech, int[] cost, string location)
		{
			// Without a given cost, the template's cost for the current damage is used.
			if (cost == null)
			{
				cost = m_mechData.getRepairCost(mech.Id);
			}
			// Paying comes first. If spending fails, nothing is started or sent. If it succeeds,
			// resources() sent to the server already has the cost taken off.
			if (spend(cost, EUpdateResourcesContext.MechRepair) != EBuyResult.Success)
			{
				return;
			}

			// The repair time returned here goes to the server together with the cost, the balance
			// after paying and the mech's repair boost id.
			long time = m_mechData.startRepair(mech.Id, false);
			rpc.Mechs.startRepair(mech.Id, resources(), cost, time, false, m_mechData.getRepairBoostId(mech.Id), location);

			if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnMechStartRepair != null)
			{
				UIDispatcher.Instance.OnMechStartRepair(mech.Id);
			}
		}

		public override bool updateRepairs()
		{
			bool completed = m_mechData.updateRepairs();
			// The event fires once, with null, when one or more repairs completed in this update.
			if (completed && WorldDispatcher.instance != null && WorldDispatcher.instance.OnMechRepaired != null)
			{
				WorldDispatcher.instance.OnMechRepaired(null);
			}
			return completed;
		}

		public override bool isBeingRepaired(string mechId)
		{
			return m_mechData.isRepairing(mechId);
		}

		/// <summary>
		/// Seconds left on the repair that ends last, and (percent) how far along it is.
		/// </summary>
		public override int getLongestRemainingRepairTime(ref float percent)
		{
			long longest = 0;
			// With no repair running, the result is 0 seconds and percent stays 1.
			percent = 1f;
			foreach (Mech mech in m_mechData.getAvailableMechs(true, true))
			{
				float p = 0f;
				long remaining = m_mechData.getRemainingRepairTime(mech.Id, ref p);
				// Only a strictly longer time replaces the current one, so on a tie the first
				// mech's percent is kept.
				if (remaining > longest)
				{
					longest = remaining;
					percent = p;
				}
			}
			return (int)longest;
		}

		/// <summary>
		/// The longest repair any damaged mech would take now.
		/// </summary>
		public override int getLongestRepairTime()
		{
			int longest = 0;
			foreach (Mech mech in m_mechData.getAvailableMechs(true, true))
			{
				// Undamaged mechs are skipped, so with no damage the result is 0.
				if (m_mechData.getDamage(mech.Id) > 0f)
				{
					longest = Math.Max(longest, mech.repairTime());
				}
			}
			return longest;
		}

		/********************************************************************************/
		/***			LOADOUT																***/
		/********************************************************************************/
		/// <summary>
		/// The component of the type on the mech: the tutorial battle's when includeTutorial and one
		/// is being fought, else the one equipped, else (includeBase, or a mech the player does not
		/// hold: a challenge's lent mech) the one its template comes with.
		/// </summary>
		public override ComponentTemplate getComponent(Mech mech, string type, bool includeBase, bool includeTutorial)
		{
			// Lookup order: the running tutorial battle's loadout, then the mech's stored loadout,
			// then its template's loadout.
			if (includeTutorial && CombatState.TutorialTarget != null && CombatState.TutorialTarget.Loadout != null)
			{
				ComponentTemplate tutorial = findComponent(CombatState.TutorialTarget.Loadout, type);
				if (tutorial != null)
				{
					return tutorial;
				}
			}

			Dictionary<string, object> loadout = m_mechData.getLoadout(mech.Id);
			// The stored loadout is keyed by the type's index as a string. Each value is the id of
			// the component in that slot.
			string index = getComponentTypeIndex(type).ToString();
			if (loadout != null && loadout.ContainsKey(index))
			{
				return ComponentTemplate.getComponentTemplate(loadout[index].ToString());
			}

			// A mech with no stored loadout falls back to its template even when includeBase is
			// false.
			if ((includeBase || loadout == null) && mech.Template.Loadout != null)
			{
				return findComponent(mech.Template.Loadout, type);
			}

			return null;
		}

		private static ComponentTemplate findComponent(string[] components, string type)
		{
			foreach (string id in components)
			{
				// Ids unknown to ComponentTemplates are skipped; the first component of the type
				// wins.
				if (id != null && ComponentTemplate.ComponentTemplates.ContainsKey(id) && ComponentTemplate.ComponentTemplates[id].Type == type)
				{
					return ComponentTemplate.ComponentTemplates[id];
				}
			}
			return null;
		}

		/// <summary>
		/// The mech's components by type name ("Weapon", "Core", ...).
		/// </summary>
		public override Dictionary<string, ComponentTemplate> getMechLoadout(Mech mech, bool includeBase, bool includeTutorial)
		{
			Dictionary<string, ComponentTemplate> result = new Dictionary<string, ComponentTemplate>();
			// Types with no component found are left out of the dictionary rather than mapped to
			// null.
			for (int i = 0; i < LOADOUT_COUNT; ++i)
			{
				string type = getComponentTypeName(i);
				ComponentTemplate component = getComponent(mech, type, includeBase, includeTutorial);
				if (component != null)
				{
					result[type] = component;
				}
			}
			return result;
		}

		public override void applyComponents(Mech mech, GameObject obj, bool drone, string allianceInsignia)
		{
			// Uses the template components where a slot is empty, and never the tutorial battle's
			// loadout.
			foreach (KeyValuePair<string, ComponentTemplate> kvp in getMechLoadout(mech, true, false))
			{
				kvp.Value.apply(mech, obj, drone, allianceInsignia);
			}
		}

		public override bool isEquipped(string mech, string componentId)
		{
			Dictionary<string, object> loadout = m_mechData.getLoadout(mech);
			if (loadout != null)
			{
				foreach (KeyValuePair<string, object> kvp in loadout)
				{
					// Loadout values come from the blob as objects, so they are compared by their
					// text.
					if (kvp.Value.ToString() == componentId)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Every copy of the component the player owns is fitted to a mech.
		/// </summary>
		public override bool isAllEquipped(string componentId)
		{
			int equipped = 0;
			foreach (Mech mech in m_mechData.getAvailableMechs(true, true))
			{
				if (isEquipped(mech.Id, componentId))
				{
					++equipped;
				}
			}
			// Counts mechs, not copies: a mech holding the component in two slots counts once.
			// Owning 2 with one mech fitted gives 1 >= 2, which is false. Owning none gives true.
			return equipped >= inventoryCount(componentId);
		}

		/// <summary>
		/// A locked mech template stays locked until the player owns one of its line.
		/// </summary>
		public override bool isLocked(string templateName)
		{
			if (!MechTemplate.Templates.ContainsKey(templateName))
			{
				return false;
			}
			MechTemplate template = MechTemplate.Templates[templateName];
			// A name that is not a known template is reported as unlocked.
			return template.Locked && !m_mechData.hasMech(template);
		}

		/********************************************************************************/
		/***			COMBAT																***/
		/********************************************************************************/
		/// <summary>
		/// Each mech sent to a fight that uses power cells (not a test of defences, a tutorial or a
		/// replay) spends one: its own if it has one charged, else one of the player's.
		/// </summary>
		public override void combatStarted()
		{
			if (!CombatState.shouldUsePowerCells() || CombatState.Mechs == null)
			{
				return;
			}

			foreach (Mech mech in CombatState.Mechs)
			{
				// The mech's own charged cell is spent first. Without one, a cell is taken from
				// the inventory. When neither exists, nothing is spent for that mech.
				if (m_mechData.numActivePowerCells(mech.Id, true) > 0)
				{
					m_mechData.usePowerCell(mech.Id);
				}
				else if (inventoryCount(PowerCellsTemplate.ITEM_NAME) > 0)
				{
					removeFromInventory(PowerCellsTemplate.ITEM_NAME, 1);
				}
			}
		}

		public override void combatEnded()
		{
			// The player is saved to the cache whenever a fight ends.
			UserSerialization.savePlayerForCache();
		}

		/********************************************************************************/
		/***			INVASIONS															***/
		/********************************************************************************/
		public override void defensiveRewards(Dictionary<string, object> invasionData, int transactionId)
		{
			MeritTemplate.awardDefenseMerit(invasionData, transactionId, this);
			// The merit is awarded first, then the transaction's reward is recorded as owed.
			m_rewards.owe(transactionId);
		}

		/********************************************************************************/
		/***			PROPERTIES															***/
		/********************************************************************************/
		public override BubbleData BubbleData { get { return m_bubbleData; } }
		public override StatsData StatsData { get { return m_statsData; } }
		public override PowersData PowersData { get { return m_powersData; } }
		public override ZoneWarData ZoneWar { get { return m_zoneWar; } }
		public override ObjectivesData Objectives { get { return m_objectives; } }
		public override RateGameData RateGame { get { return m_rateGame; } }
		public override RewardsData Rewards { get { return m_rewards; } }
		public override BoostData Boosts { get { return m_boosts; } }
		public override GiftData Gifts { get { return m_gifts; } }
		public override NewsData NewsData { get { return m_newsData; } }
		public override InvasionData InvasionData { get { return m_invasionData; } }
		public override TierData Tier { get { return m_tier; } }
		public override ResearchData Research { get { return m_research; } }
		public override TutorialData TutorialData { get { return m_tutorialData; } }

		public override TransactionData Transactions
		{
			get { return m_transactions; }
			set { m_transactions = value; }
		}

		public override string Alliance
		{
			get { return m_alliance; }
			set { m_alliance = value; }
		}

		public override bool HighMatchWeight
		{
			// Write-only here; the value reaches the blob through save.
			set { m_highMatchWeight = value; }
		}

		public override int CommandRank
		{
			get { return m_commandRank; }
			// Setting the command rank or rating refreshes the UI. Setting ranking points or
			// initial targets does not.
			set
			{
				m_commandRank = value;
				updateUI();
			}
		}

		public override int Rating
		{
			get { return m_rating; }
			set
			{
				m_rating = value;
				updateUI();
			}
		}

		public override int RankingPoints
		{
			get { return m_rankingPoints; }
			set { m_rankingPoints = value; }
		}

		public override int InitialTargets
		{
			get { return m_initialTargets; }
			set { m_initialTargets = value; }
		}

		public override void addPendingAlliance(string name, bool add)
		{
			if (add)
			{
				// Adding skips a name already held, so a name appears once. Removing drops every
				// match, compared by text because the list is loaded from the blob as objects.
				if (!hasPendingAlliance(name))
				{
					m_pendingAlliances.Add(name);
				}
			}
			else
			{
				m_pendingAlliances.RemoveAll(o => o.ToString() == name);
			}
		}

		public override bool hasPendingAlliance(string name)
		{
			return m_pendingAlliances.Exists(o => o.ToString() == name);
		}

		public override void clearPendingAlliance()
		{
			m_pendingAlliances.Clear();
		}
	}
}
