/*
 * Holds a player's resources, points, map index and user type, and runs purchases, upgrades,
 * refunds and invasion losses against them. A static table keeps one Player per serialization
 * location: load picks the subclass, and init reads the blob or seeds a new player from settings.
 * Every resource change goes through updateResources, which records stats, keeps the count from
 * going below zero and calls updateUI. Buying checks first and charges second, and tells the
 * server only after the local charge succeeds. Platform purchases finish later in onPurchase,
 * which uses a single stored static callback. Inbox events reach the player through callbacks
 * handed to InboxSerializer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using metaMap;
using net;
using settings;
using UI;
using utils;
using world.ui.bubble;
using combat;


namespace world
{
    // class to handle all player stuff and cash out
    public class Player : SettingsReader
    {
        /// <summary>
        /// Results of buy, upgrade and purchase checks. This class itself returns Success, NoCash,
        /// NoCommandRank, NoCap, NoBattlePoints and PurchaseFailed, and passes through whatever
        /// template.canBuy or template.canUpgrade report.
        /// </summary>
        public enum EBuyResult
        {
            Success,
            NoCash,
            NoCommandShipLevel,
            NoCommandRank,
            NoCap,
            NoBlackMarket,
            NoBattlePoints,
            PurchaseFailed
        }

        /// <summary>
        /// Labels for why resources changed, passed into updateResources. For influence gains, the
        /// name from ToString goes to StatsManager. DefenseReward, ObjectiveReward and Collect also
        /// feed SessionTracker totals.
        /// </summary>
        public enum EUpdateResourcesContext
        {
            Rename,
            Cheat,
            Victory,
            Sell,
            DefenseReward,
            Collect,
            BuyResources,
            BuyResourcesInline,
            BuyItem,
            BuyCommandRank,
            BuyComponentSlotUpgrade,
            UpgradeItem,
            Invasion,
            InvasionReimburse,
            MechRepair,
            MechRepairBribe,
            MechUpgrade,
            MechUpgradeBribe,
            MechPurchase,
            ComponentUpgradeBribe,
            BaseRepair,
            SpeedupMechRepair,
            SpeedupMechRepairContext,
            SpeedupBuild,
            SpeedupPowerBuild,
            UpgradeInstantly,
            Scout,
            PowerRefund,
            PowerUpgrade,
            PowerBuy,
            ObjectiveReward,
            MetaBribeClaimTimer,
            MetaBribeCooldownTimer,
            MetaBribeOperationTimer,
            MetaOperationCost,
            MetaOperationReward,
            MetaOperationUpgrade,
            MetaBribeOperationUpgradeTimer,
            Attack,
            MetaBlackMarketUnlock,
            MetaBribeBlackMarketCooldownTimer,
            Remap,
            AllianceCreate,
            Promo,
            ScanRewards,
            MechSell
        }

        /// <summary>
        /// Resource ids from 0 up to RESOURCE_COUNT - 1 index m_resources and every cost or amount
        /// array used here. The negative ids are never stored in that array, so getResource and
        /// updateResources only take 0, 1 or 2.
        /// </summary>
        public const int RESOURCE_POWER_CELLS = -3;
        public const int RESOURCE_RATING = -2;
        public const int RESOURCE_XP = -1;
        public const int RESOURCE_PHAZON = 0;
        public const int RESOURCE_CREDITS = 1;
        public const int RESOURCE_INFLUENCE = 2;
        public const int RESOURCE_COUNT = 3;
        // The resources by the names the meta map's screens give them.
        public const int PLASMA = RESOURCE_PHAZON;
        public const int CASH = RESOURCE_CREDITS;
        public const int INFLUENCE = RESOURCE_INFLUENCE;
        public const int RATING = RESOURCE_RATING;
        public const int BATTLEPOINTS = RESOURCE_XP;

        /// <summary>
        /// Keys into the serialized player dictionary. This class reads points, resources, map
        /// index and type in init, writes three of them in save, and reads PLAYER_MECH_ID to get
        /// the attacker id from inbox data.
        /// </summary>
        public const string PLAYER_MAP_INDEX = "mi";
        public const string PLAYER_RESOURCES = "r";
        public const string PLAYER_POINTS = "p";
        public const string PLAYER_PENDING_LEVEL = "pl";
        public const string PLAYER_RANK_POINTS = "rp";
        public const string PLAYER_UNLOCKS = "u";
        public const string PLAYER_COMPONENTS = "c";
        public const string PLAYER_INVENTORY = "i";
        public const string PLAYER_META = "m";
        public const string PLAYER_MECH_ID = "id";
        public const string PLAYER_MECH_DATA = "md";
        public const string PLAYER_MERIT = "pm";
        public const string PLAYER_ALLIANCE = "ally";
        public const string PLAYER_PENDING_ALLIANCES = "pa";
        public const string PLAYER_INITIAL_TARGETS = "it";
        public const string PLAYER_INBOX = "in";
        public const string PLAYER_REWARDS = "rw";
        public const string PLAYER_TUTORIAL = "t";
        public const string PLAYER_BOOSTS = "b";
        public const string PLAYER_BUBBLE = "bb";
        public const string PLAYER_STATS = "st";
        public const string PLAYER_TYPE = "type";
        public const string PLAYER_CHALLENGE = "cl";
        public const string PLAYER_MATCH_WEIGHT = "mw";
        public const string PLAYER_GIFTS = "gd";
        public const string PLAYER_COMMAND_RANK = "cr";
        public const string PLAYER_TIER = "tr";
        public const string PLAYER_RESEARCH = "rs";
        public const string PLAYER_RATING = "rt";
        public const string PLAYER_POWERS = "pw";
        public const string PLAYER_OBJECTIVES = "ob";
        public const string PLAYER_RATE_GAME = "rg";
        public const string PLAYER_INVASION_DATA = "kid";
        public const string PLAYER_PENDING_INVENTORY = "pi";
        public const string PLAYER_ZONE_WAR = "zw";
        public const string PLAYER_NEWS_DATA = "pn";

        /// <summary>
        /// Loadout slot indices. getComponentTypeIndex and getComponentTypeName map between these
        /// numbers and their type names, and LOADOUT_COUNT is the number of slots.
        /// </summary>
        public const int LOADOUT_CORE = 0;
        public const int LOADOUT_WEAPON = 1;
        public const int LOADOUT_FRAME = 2;
        public const int LOADOUT_ABILITY = 3;
        public const int LOADOUT_CUSTOM = 4;
        public const int LOADOUT_MAIN = 5;
        public const int LOADOUT_COUNT = 6;

        public const string LOCATION_BUILD_MENU = "build_menu";
        public const string LOCATION_SMUGGLER = "smuggler";
        public const string LOCATION_HANGAR_ORB = "hangar_orb";
        public const string LOCATION_HANGAR_HOME = "hangar_home";
        public const string LOCATION_HANGAR_COMBAT = "hangar_combat";
        public const string LOCATION_HANGAR_AUTO = "hangar_auto";
        public const string LOCATION_TUTORIAL = "tutorial";

        /// <summary>
        /// Map index picked for the first new player in this run, or -1 before any has been picked.
        /// Later new players reuse it, so they all get the same map.
        /// </summary>
        private static int s_newMapIndex = -1;

        /// <summary>
        /// Callback for the one platform purchase in progress. buy sets it only when
        /// PurchaseManager is not busy, and onPurchase calls it once and then clears it.
        /// </summary>
        private static OnBuyComplete m_currentPurchaseCallback = null;

        public delegate void OnBuyComplete(EBuyResult result, string id, object data);

        /// <summary>
        /// Builds a player for a location and stores it at that location's slot in the three-entry
        /// table, replacing any earlier one. Home makes a ReplayPlayer while combat is in replay
        /// mode and a HomePlayer otherwise. init runs before the player is returned, so callers get
        /// a player already filled from the blob.
        /// </summary>
        public static Player load(object blob, UserSerialization.ELocation location)
        {
            if (m_players == null)
            {
                m_players = new Player[3];
            }

            if (location == UserSerialization.ELocation.Home)
            {
                if (CombatState.Mode == CombatState.EMode.Replay)
                {
                    m_players[(int)location] = new ReplayPlayer();
                }
                else
                {
                    m_players[(int)location] = new HomePlayer();
                }
            }
            else if (location == UserSerialization.ELocation.Temp)
            {
                m_players[(int)location] = new TempPlayer();
            }
            else if (location == UserSerialization.ELocation.Away)
            {
                m_players[(int)location] = new AwayPlayer();
            }
            else
            {
                Logger.Bomb("location " + location + " not handled");
            }

            m_players[(int)location].init(blob);

            return m_players[(int)location];
        }
        /// <summary>
        /// True once any load has created the table. The table stays non-null after clearPlayer, so
        /// this does not mean a given location holds a player.
        /// </summary>
        public static bool loaded()
        {
            return m_players != null;
        }

        /// <summary>
        /// Serializes only the Home player, through its virtual save.
        /// </summary>
        public static object savePlayer(bool clientOnly)
        {
            Player player = m_players[(int)UserSerialization.ELocation.Home];

            object result = player.save(clientOnly);

            return result;
        }

        /// <summary>
        /// The player at home, whose base the screens show.
        /// </summary>
        public static Player getPlayer()
        {
            return getPlayer(UserSerialization.ELocation.Home);
        }

        /// <summary>
        /// Returns whatever is stored for the location, which is null after clearPlayer or before
        /// that location is loaded.
        /// </summary>
        public static Player getPlayer(UserSerialization.ELocation location)
        {
            return m_players[(int)location];
        }

        public static void clearPlayer(UserSerialization.ELocation location)
        {
            m_players[(int)location] = null;
        }

        private static Player[] m_players;

        /// <summary>
        /// Maps a component type name to its loadout slot, for example "Ability" to 3. The match is
        /// case-sensitive, and an unknown name goes to Logger.Crash before the lookup.
        /// </summary>
        public static int getComponentTypeIndex(string type)
        {
            Dictionary<string, int> index = new Dictionary<string, int>
        {
            { "Frame", Player.LOADOUT_FRAME},
            { "Core", Player.LOADOUT_CORE},
            { "Weapon", Player.LOADOUT_WEAPON},
            { "Ability", Player.LOADOUT_ABILITY},
            { "Custom", Player.LOADOUT_CUSTOM},
            { "Main", Player.LOADOUT_MAIN},
        };

            if (index.ContainsKey(type) == false)
            {
                Logger.Crash("Component type " + type + " not known");
            }

            return index[type];
        }

        /// <summary>
        /// Reverse of getComponentTypeIndex. The array order matches the LOADOUT constants, so 2
        /// gives "Frame". An index outside 0 to 5 throws.
        /// </summary>
        public static string getComponentTypeName(int index)
        {
            string[] name = new string[] { "Core", "Weapon", "Frame", "Ability", "Custom", "Main" };

            return name[index];
        }

        /// <summary>
        /// Joins the prefix and the number, so id 7 gives "chg_7".
        /// </summary>
        public static string getChallengeName(int id)
        {
            string result = "chg_";

            result += id;

            return result;
        }

        private int[] m_resources;
        private int m_points;
        private int m_mapIndex;
        private int m_userType;

        /// <summary>
        /// Starts with zero of each resource. init may replace the array with a parsed one or a
        /// copy of the starting resources.
        /// </summary>
        public Player()
        {
            m_resources = new int[Player.RESOURCE_COUNT];
        }

        /// <summary>
        /// The blob counts as an existing player only if it holds a points entry. Without one, even
        /// a non-null blob is treated as a new player.
        /// </summary>
        protected virtual void init(object blob)
        {
            bool isNewPlayer = true;

            if (blob != null)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)blob;

                if (data.ContainsKey(PLAYER_POINTS))
                {
                    isNewPlayer = false;

                    Points = int.Parse(data[PLAYER_POINTS].ToString());

                    // Older saves kept a single number instead of an array. That number becomes
                    // phazon, and the other resources stay at zero.
                    if (data[PLAYER_RESOURCES].GetType() == typeof(Int64)) // old
                    {
                        m_resources[Player.RESOURCE_PHAZON] = int.Parse(data[PLAYER_RESOURCES].ToString());
                    }
                    else
                    {
                        m_resources = getPossibleResources(data, PLAYER_RESOURCES);
                    }

                    if (data.ContainsKey(PLAYER_MAP_INDEX))
                    {
                        m_mapIndex = int.Parse(data[PLAYER_MAP_INDEX].ToString());
                    }

                    if (data.ContainsKey(PLAYER_TYPE))
                    {
                        m_userType = int.Parse(data[PLAYER_TYPE].ToString());
                    }
                }
            }

            if (isNewPlayer)
            {
                // Cloned so that changes to this player's resources do not change the shared
                // starting values in settings.
                m_resources = (int[])Settings.StartingResources.Clone();

                // m_mapIndex starts at 0. The loop keeps drawing a random map from 0 up to but not
                // including NumMaps until it finds one that is not bot-only. If 0 is already
                // allowed, no draw happens.
                if (s_newMapIndex < 0)
                {
                    while (Creator.BotOnlyIndices.Contains(m_mapIndex))
                    {
                        m_mapIndex = UnityEngine.Random.Range(0, TerrainTileTemplate.NumMaps);
                    }

                    s_newMapIndex = m_mapIndex;
                }
                else
                {
                    m_mapIndex = s_newMapIndex;
                }

                Points = 0;

                // Records the starting influence as granted with no context label. Only new
                // players do this, so loading a saved player does not count it again.
                utils.StatsManager.grant(RESOURCE_INFLUENCE, m_resources[RESOURCE_INFLUENCE], null);
            }

            // Runs for both new and loaded players, after all fields are set.
            updateUI();
        }

        public virtual void restart()
        {
        }

        /// <summary>
        /// Returns a copy, so callers can read or send it without changing the player's real
        /// counts.
        /// </summary>
        public int[] resources()
        {
            return (int[])m_resources.Clone();
        }

        public int getResource(int type)
        {
            return m_resources[type];
        }

        /// <summary>
        /// Applies a signed change to one resource and refreshes the UI. Influence gains are sent
        /// to stats, and defense or objective rewards are also counted in SessionTracker. Influence
        /// losses tell BubbleManager, when it exists. Credits or phazon gained through Collect go
        /// to the base-earnings tracker, credits in the second argument and phazon in the first.
        /// </summary>
        public virtual void updateResources(int type, int delta, EUpdateResourcesContext statsContext, string statsContextLabel = null)
        {
            // handle bubble info
            if (type == RESOURCE_INFLUENCE)
            {
                if (delta > 0)
                {
                    StatsManager.grant(RESOURCE_INFLUENCE, delta, statsContext.ToString());

                    if (statsContext == EUpdateResourcesContext.DefenseReward)
                        SessionTracker.currencyEarnedFromDefenses(delta);
                    else if (statsContext == EUpdateResourcesContext.ObjectiveReward)
                        utils.SessionTracker.currencyEarnedFromObjectives(delta);
                }
                else if (delta < 0 && BubbleManager.Instance != null)
                {
                    BubbleManager.Instance.resourceUpdated();
                }
            }
            else if (statsContext == EUpdateResourcesContext.Collect)
            {
                if (type == RESOURCE_CREDITS)
                    SessionTracker.currencyEarnedFromBase(0, delta);
                else if (type == RESOURCE_PHAZON)
                    SessionTracker.currencyEarnedFromBase(delta, 0);
            }

            // The result is floored at zero. With 50 credits and a delta of -80, the sum is -30,
            // so credits end at 0 and only 50 is really removed.
            m_resources[type] = getResource(type) + delta;

            if (m_resources[type] < 0) // would happen with client lag and double boost of enemy stealing, just ignore
            {
                m_resources[type] = 0;
            }

            updateUI();
        }

        /// <summary>
        /// Each position in the array is a resource id, and zeros are skipped. Every nonzero entry
        /// is added through updateResources with the Sell context, so negative entries subtract.
        /// </summary>
        public void refund(int[] amount)
        {
            int length = amount.Length;

            for (int i = 0; i < length; ++i)
            {
                if (amount[i] != 0)
                {
                    updateResources(i, amount[i], EUpdateResourcesContext.Sell);
                }
            }
        }

        /// <summary>
        /// The base class has no inventory, mechs or data sections. These members return empty
        /// defaults (0, false or null) or do nothing until a subclass overrides them.
        /// </summary>
        public virtual int inventoryCount(string item)
        {
            return 0;
        }

        public virtual void addToInventory(string item, int count)
        {
        }

        public virtual void removeFromInventory(string item, int count)
        {
        }

        public virtual Dictionary<string, object> Inventory
        {
            get { return null; }
        }

        public virtual int ownedHangarSlots()
        {
            return 0;
        }

        public virtual int numLoadoutSlots()
        {
            return 0;
        }

        public virtual string addNewMech(string mechTemplateId, string[] loadout)
        {
            return null;
        }

        public virtual bool removeMech(string mechId)
        {
            return false;
        }

        public virtual List<Mech> getAvailableMechs(bool allowRepairing, bool allowDead = false)
        {
            return null;
        }

        public virtual float MechHealthPercentage(Mech mech)
        {
            return 0f;
        }

        public virtual MechData MechData
        {
            get { return null; }
        }

        public virtual BubbleData BubbleData
        {
            get { return null; }
        }

        public virtual StatsData StatsData
        {
            get { return null; }
        }

        public virtual PowersData PowersData
        {
            get { return null; }
        }

        public virtual ZoneWarData ZoneWar
        {
            get { return null; }
        }

        public virtual ObjectivesData Objectives
        {
            get { return null; }
        }

        public virtual RateGameData RateGame
        {
            get { return null; }
        }

        public virtual string PendingInventory
        {
            get { return null; }
        }

        public virtual void applyPendingInventory(string id)
        {
        }

        public virtual string getMechTemplate(Mech mech)
        {
            return null;
        }

        public virtual void startRepair(Mech mech, int[] cost, string location)
        {
        }

        public virtual bool updateRepairs()
        {
            return false;
        }

        public virtual string getHealthStateName(Mech mech, bool state)
        {
            return null;
        }

        public virtual string getHealthStateIcon(Mech mech)
        {
            return null;
        }

        public virtual int getLongestRemainingRepairTime(ref float percent)
        {
            return 0;
        }

        public virtual int getLongestRepairTime()
        {
            return 0;
        }

        public virtual float getOverallMechHealthPercent()
        {
            return 0f;
        }

        public virtual bool isBeingRepaired(string mechId)
        {
            return false;
        }

        public virtual void mechDamaged(Mech mech, float max, float amount)
        {
        }

        public virtual bool isLocked(string templateName)
        {
            return false;
        }

        public virtual bool isAllEquipped(string componentId)
        {
            return false;
        }

        public virtual bool isEquipped(string mech, string componentId)
        {
            return false;
        }

        public virtual void applyComponents(Mech mech, GameObject obj, bool drone, string allianceInsignia = null)
        {
        }

        public virtual ComponentTemplate getComponent(Mech mech, string type, bool includeBase, bool includeTutorial)
        {
            return null;
        }

        public virtual Dictionary<string, ComponentTemplate> getMechLoadout(Mech mech, bool includeBase, bool includeTutorial)
        {
            return null;
        }

        public virtual int numAvailableMechs()
        {
            return 0;
        }

        public virtual bool isPvpActive()
        {
            return false;
        }

        public virtual metaMap.MetaData Meta
        {
            get { return null; }
            set { }
        }

        public virtual RewardsData Rewards
        {
            get { return null; }
        }

        public virtual BoostData Boosts
        {
            get { return null; }
        }

        public virtual GiftData Gifts
        {
            get { return null; }
        }

        public virtual NewsData NewsData
        {
            get { return null; }
        }

        public virtual InvasionData InvasionData
        {
            get { return null; }
        }

        public virtual world.ui.NewItemsHelper NewItemsHelper
        {
            get { return null; }
        }

        public virtual TierData Tier
        {
            get { return null; }
        }

        public virtual ResearchData Research
        {
            get { return null; }
        }

        public virtual string Alliance
        {
            get { return null; }
            set { }
        }

        public virtual bool HighMatchWeight
        {
            set { }
        }

        public virtual int CommandRank
        {
            get { return 0; }
            set { }
        }

        public virtual int Rating
        {
            get { return 0; }
            set { }
        }

        public virtual TutorialData TutorialData
        {
            get { return null; }
        }

        /// <summary>
        /// Read from the blob's type entry in init. It stays 0 for new players and for blobs that
        /// have no type entry.
        /// </summary>
        public int UserType
        {
            get { return m_userType; }
        }

        public virtual void addPendingAlliance(string name, bool add)
        {
        }

        public virtual bool hasPendingAlliance(string name)
        {
            return false;
        }

        public virtual void clearPendingAlliance()
        {
        }

        public virtual int InitialTargets
        {
            get { return 0; }
            set { }
        }

        public virtual TransactionData Transactions
        {
            get { return null; }
            set { }
        }

        public virtual void combatStarted()
        {
        }

        public virtual void combatEnded()
        {
        }

        /// <summary>
        /// The setter caps the value at Settings.MaxPoints but sets no lower bound. Every set,
        /// including the one during init, calls updateUI.
        /// </summary>
        public int Points
        {
            get {
                return m_points;
            }

            set {
                m_points = Mathf.Min(Settings.MaxPoints, value);

                updateUI();
            }
        }

        /// <summary>
        /// Reads the shared inbox data for the location and sends invasion, revenge-reply and scout
        /// entries to this player's handlers. The last-stolen-resources session value is cleared
        /// afterwards, whatever the inbox held.
        /// </summary>
        protected virtual void updateFromInbox(UserSerialization.ELocation location)
        {
            new InboxSerializer(UserSerialization.InboxData, location)
            {
                OnInvasion = onInboxInvasion,
                OnRevengeReply = onRevengeReply,
                OnScout = onScout,
            }.parse();

            meta.SessionStatus.LastResourcesStolen = null;
        }

        /// <summary>
        /// Works out the shortfall for each resource and never returns a negative value. For a cost
        /// of [100, 50, 0] with [30, 80, 10] on hand, the result is [70, 0, 0].
        /// </summary>
        public int[] getMissingResources(int[] cost)
        {
            int[] result = new int[RESOURCE_COUNT];

            for (int i = 0; i < RESOURCE_COUNT; ++i)
            {
                int amount = cost[i];

                amount -= m_resources[i];

                if (amount > 0)
                {
                    result[i] = amount;
                }
            }

            return result;
        }

        /// <summary>
        /// A null cost counts as affordable. Otherwise it returns NoCash as soon as any of the
        /// first RESOURCE_COUNT entries is more than the player has.
        /// </summary>
        public EBuyResult canBuy(int[] resources)
        {
            if (resources != null)
            {
                for (int i = 0; i < Player.RESOURCE_COUNT; ++i)
                {
                    if (m_resources[i] < resources[i])
                    {
                        return EBuyResult.NoCash;
                    }
                }
            }

            return EBuyResult.Success;
        }

        /// <summary>
        /// canBuy checks every resource before anything is taken, so a cost the player cannot
        /// afford leaves all resources unchanged. Each nonzero entry is then subtracted through
        /// updateResources.
        /// </summary>
        public EBuyResult spend(int[] resources, EUpdateResourcesContext statsContext, string statsContextLabel = null)
        {
            if (resources != null)
            {
                EBuyResult error = canBuy(resources);

                if (error != EBuyResult.Success)
                {
                    return error;
                }

                bool spend = true;

                if (spend)
                {
                    for (int i = 0; i < RESOURCE_COUNT; ++i)
                    {
                        if (resources[i] != 0)
                        {
                            updateResources(i, -resources[i], statsContext, statsContextLabel);
                        }
                    }
                }
            }

            return EBuyResult.Success;
        }

        /// <summary>
        /// The template's own upgrade rules are checked before the upgrade cost, so a failure there
        /// is reported instead of NoCash.
        /// </summary>
        public EBuyResult canUpgrade(ObjectTemplate template)
        {
            EBuyResult result = template.canUpgrade(this);

            if (result != EBuyResult.Success)
            {
                return result;
            }

            return canBuy(template.UpgradeCost());
        }

        public delegate void OnPreUpgrade(string id, object data);

        /// <summary>
        /// onPreUpgrade runs only when the upgrade is allowed, and before the cost is spent.
        /// onBuyComplete is always called with the final result. This method makes no server call.
        /// </summary>
        public void upgrade(ObjectTemplate template, OnPreUpgrade onPreUpgrade, OnBuyComplete onBuyComplete, object data)
        {
            EBuyResult error = canUpgrade(template);

            if (error == EBuyResult.Success)
            {
                onPreUpgrade(template.Id, data);

                int[] cost = template.UpgradeCost();

                error = spend(cost, EUpdateResourcesContext.UpgradeItem, template.Id);
            }

            onBuyComplete(error, template.Id, data);
        }

        /// <summary>
        /// A pending gift for the template returns Success before any other check. The checks then
        /// run in this order: command rank, purchase cap (skipped when ignoreCap is set), the
        /// template's own rule, and finally the cost.
        /// </summary>
        public EBuyResult canBuy(ObjectTemplate template, bool ignoreCap = false)
        {
            if (Gifts.getPending(template.Id, true) > 0)
            {
                return EBuyResult.Success;
            }

            if (CommandRank < template.RequiredCommandRank)
            {
                return EBuyResult.NoCommandRank;
            }

            if (ignoreCap == false && CapTemplate.validForPurchase(template) == false)
            {
                return EBuyResult.NoCap;
            }

                EBuyResult result = template.canBuy();

            if (result != EBuyResult.Success)
            {
                return result;
            }

            return canBuy(template.Cost());
        }

        public void buy(ObjectTemplate template, bool ignoreCap, OnBuyComplete onBuyComplete, object data, bool clientOnly = false)
        {
            buy(template, ignoreCap, onBuyComplete, data, clientOnly, null, null);
        }

        /// <summary>
        /// A template with a ProductId goes through the platform store, and the result arrives
        /// later in onPurchase. If the store is busy, nothing happens and onBuyComplete is not
        /// called. Any other template is charged at once, and onBuyComplete is called in every
        /// case.
        /// </summary>
        public void buy(ObjectTemplate template, bool ignoreCap, OnBuyComplete onBuyComplete, object data, bool clientOnly, object serverData, string location)
        {
            if (template.ProductId != null)
            {
                if (Platform.PurchaseManager.busy == false)
                {
                    m_currentPurchaseCallback = onBuyComplete;

                    Platform.PurchaseManager.buy(template.ProductId);
                }
            }
            else
            {
                EBuyResult error = canBuy(template, ignoreCap);
                if (error == EBuyResult.Success)
                {
                    // Components that need XP are paid with tier points, not resources. If there
                    // are too few points, the result is NoBattlePoints and nothing is deducted.
                    if (template is ComponentTemplate && (template as ComponentTemplate).RequiredXP != 0)
                    {
                        int cost = (template as ComponentTemplate).RequiredXP;
                        if (Tier.Points < cost)
                        {
                            error = EBuyResult.NoBattlePoints;
                        }
                        else
                        {
                            Tier.Points -= cost;
                            updateUI();
                        }

                    }
                    else
                    {
                        int[] cost = template.Cost();

                        error = spend(cost, EUpdateResourcesContext.BuyItem, template.Id);
                    }

                    // The server is told about the buy only when the local charge succeeded. The
                    // current resources and tier points are sent as they stand.
                    if (!clientOnly && error == EBuyResult.Success)
                    {
                        rpc.Inventory.buy(template.Id, null, resources(), Tier.Points, serverData, location);
                    }

                    // Runs whenever canBuy succeeded, even when the tier-point charge then failed.
                    Platform.Achievements.report();
                }

                onBuyComplete(error, template.Id, data);
            }
        }

        /// <summary>
        /// Finishes a platform purchase. On success, the influence template's amounts are credited,
        /// the player is saved to the cache and the server is told, and the IAP stat is sent only
        /// after the server replies with success. The stored callback then gets Success or
        /// PurchaseFailed, together with the influence template's id.
        /// </summary>
        public void onPurchase(string productId, int quantity, bool success, string data, double price, string currencyCode)
        {
            InfluenceTemplate influence = ObjectTemplate.getInfluenceTemplateForProductId(productId);

            if (success)
            {
                boughtResources(influence);

                UserSerialization.savePlayerForCache();

                rpc.Inventory.buy(influence.Id, data, resources(), Tier.Points, null, null).onSuccess = (object response) =>
                {
                    StatsManager.iap(quantity, productId, price, currencyCode, data);
                };
            }

            if (m_currentPurchaseCallback != null)
            {
                m_currentPurchaseCallback(success ? EBuyResult.Success : EBuyResult.PurchaseFailed, influence.Id, null);

                m_currentPurchaseCallback = null;
            }
        }

        /// <summary>
        /// Position i in template.Amounts is resource id i, and zero amounts are skipped. A
        /// power-cell template also adds BundleSize of its item to the inventory and triggers the
        /// recharge-complete UI event when something listens for it.
        /// </summary>
        public void boughtResources(ObjectTemplate template)
        {
            int i = 0;

            foreach (int amount in template.Amounts)
            {
                if (amount != 0)
                {
                    updateResources(i, amount, EUpdateResourcesContext.BuyResources);
                }

                ++i;
            }

            if (template is PowerCellsTemplate)
            {
                addToInventory((template as PowerCellsTemplate).Item, template.BundleSize);

                if (UIDispatcher.Instance.OnMechPowerCellRechargeComplete != null)
                {
                    UIDispatcher.Instance.OnMechPowerCellRechargeComplete(null);
                }

                updateUI();
            }
        }

        public virtual string getWallTemplate(string root)
        {
            return null;
        }

        /// <summary>
        /// Writes only resources, points and map index. Subclasses extend this dictionary with
        /// their own sections.
        /// </summary>
        protected virtual Dictionary<string, object> save(bool clientOnly)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add(PLAYER_RESOURCES, m_resources);
            result.Add(PLAYER_POINTS, m_points);
            result.Add(PLAYER_MAP_INDEX, m_mapIndex);

            return result;
        }

        protected virtual void updateUI()
        {
        }

        public virtual int RankingPoints
        {
            get { return 0; }
            set { }
        }

        public int MapIndex
        {
            get { return m_mapIndex; }
        }

        /// <summary>
        /// Goes through every wall template, finds its upgrade root, and adds the wall that
        /// getWallTemplate gives for that root. A wall is added once, and only when the player has
        /// at least one building of that root.
        /// </summary>
        public List<ObjectTemplate> getAvailableWalls()
        {
            List<ObjectTemplate> result = new List<ObjectTemplate>();

            foreach (KeyValuePair<string, ObjectTemplate> pair in ObjectTemplate.Templates)
            {
                if (pair.Value.isWall())
                {
                    string rootTemplateName = UpgradeMatrix.getRoot(pair.Value.Id);

                    string wallName = getWallTemplate(rootTemplateName);

                    ObjectTemplate wallTemplate = ObjectTemplate.Templates[wallName];

                    if (result.Contains(wallTemplate) == false)
                    {
                        if (CapTemplate.getExisting(ObjectTemplate.Templates[rootTemplateName]) > 0)
                        {
                            result.Add(wallTemplate);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For an applicable revenge reply, adds a pending transaction for the attacker, unless
        /// that attacker already has one. The amount is entry 2 of the revenge-win reward's Request
        /// array.
        /// </summary>
        private void onRevengeReply(object data, bool applicable)
        {
            if (applicable)
            {
                Dictionary<string, object> revengeData = (Dictionary<string, object>)data;

                int attackerId = getPossibleInt(revengeData, PLAYER_MECH_ID);

                if (Transactions.hasPending(attackerId) == false)
                {
                    int revengeGive = settings.Rewards.Templates[settings.Rewards.RevengeWin].Request[2];

                    Transactions.addPending(attackerId, revengeGive);
                }
            }
        }

        /// <summary>
        /// Counts one more scout on the Home meta data, removes any transaction stored for the
        /// attacker, and marks transactions dirty so that the change is saved.
        /// </summary>
        private void onScout(object data)
        {
            MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);

            metaData.incScouts();

            Dictionary<string, object> revengeData = (Dictionary<string, object>)data;

            int attackerId = getPossibleInt(revengeData, PLAYER_MECH_ID);

            Transactions.delete(attackerId);

            Transactions.setDirty();
        }

        /// <summary>
        /// Inbox entries not marked applicable are ignored. Applicable ones are handed to
        /// InvasionCalculation together with this player.
        /// </summary>
        private void onInboxInvasion(object data, bool applicable)
        {
            if (applicable)
            {
                InvasionCalculation.ProcessInvasion(this, data);
            }
        }

        public virtual void defensiveRewards(Dictionary<string, object> invasionData, int transactionId)
        {
        }

        public virtual void invasionLoss(int attackerId, int transactionId, CombatState.EType type)
        {
        }

        /// <summary>
        /// The array length is RESOURCE_INFLUENCE, which is 2, so only phazon and credits are taken
        /// and influence is left alone. Each returned amount is the requested loss as a negative
        /// number, before updateResources floors the balance at zero.
        /// </summary>
        public virtual int[] removeResourcesFromInvasion(int[] resourcesLost)
        {
            int[] amounts = new int[Player.RESOURCE_INFLUENCE];

            for (int i = 0; i < amounts.Length; ++i)
            {
                updateResources(i, -resourcesLost[i], Player.EUpdateResourcesContext.Invasion);

                amounts[i] = -resourcesLost[i];
            }

            return amounts;
        }

        /// <summary>
        /// Caps the loss so that each resource stays at or above its protected floor. The floor
        /// comes from the command-rank protection applied to the resource caps for the command ship
        /// level. As with the other overload, only phazon and credits are touched.
        /// </summary>
        public virtual int[] removeResourcesFromInvasion(string invasionId, int commandShipLevel, int[] resourcesLost)
        {
            BalanceSettings.InvasionProtection protection = BalanceSettings.getInvasionProtection(CommandRank);

            int[] totalResources = Settings.getResourceCaps(commandShipLevel);

            int[] safeResources = protection.GetProtectedResources(totalResources);

            int[] amounts = new int[Player.RESOURCE_INFLUENCE];

            for (int i = 0; i < amounts.Length; ++i)
            {
                int currentResource = getResource(i);

                // With 1000 on hand, a loss of 800 and a floor of 400, the new value is max(200,
                // 400) = 400 and the actual loss is -600. With 300 on hand, the result is
                // max(-500, 400) = 400, and min(100, 0) keeps the change at 0, so a player below
                // the floor is never raised to it.
                int newResource = Mathf.Max(currentResource - resourcesLost[i], safeResources[i]);

                int actualLost_NegativeNumberOfCourseDuh = Mathf.Min(newResource - currentResource, 0);

                updateResources(i, actualLost_NegativeNumberOfCourseDuh, Player.EUpdateResourcesContext.Invasion);

                amounts[i] = actualLost_NegativeNumberOfCourseDuh;
            }

            return amounts;
        }
    }
}
