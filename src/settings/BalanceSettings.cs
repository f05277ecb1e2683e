/*
 * Loads balance configuration from nested config dictionaries into static fields and answers
 * queries against them. The configuration covers command rank, tiers, raiding loot and protection
 * tables, mech and reinforcement slots, loadout slots and certificates. Init must run first, and
 * calculateRankValues must run before getRankRating, because getRankRating indexes RankValues in
 * the same per-factor pair layout. A loot roll seeds Unity's shared random generator from a Seed,
 * picks weighted tier entries, scales them by PvP or PvE multipliers, and for arena applies
 * per-resource scalars. Protection lookups scan threshold tables from the end and return the last
 * entry the input reaches.
 */
using System.Collections.Generic;
using world;
using UnityEngine;
using System.Globalization;
using utils;
using metaMap;

namespace settings
{
    /// <summary>
    /// Holds all loaded data in static fields, so every caller shares one set of balance tables.
    /// Nested types read their values through the SettingsReader helpers.
    /// </summary>
    public class BalanceSettings : SettingsReader
    {
        /// <summary>
        /// Carries the target and sector ids that, together with the user id and a time window,
        /// decide which loot a roll produces.
        /// </summary>
        public class Seed
        {
            private int m_targetId;
            private int m_sectorId;
            public Seed(int targetId, int sectorId)
            {
                m_targetId = targetId;
                m_sectorId = sectorId;
            }
            /// <summary>
            /// Combines the parts with bitwise OR: the user id shifted left 16 bits, the sector id
            /// shifted 8, the target id in the low bits, and the number of whole 3*24*60*60-unit
            /// periods of server time shifted 24. The seed stays the same within one period and
            /// changes when the next period begins.
            /// </summary>
            public int getSeed()
            {
                long days = 3 * 24 * 60 * 60;
                long time = TimeUtils.getServerTime();
                // For example, server times from 518400 to 777599 all give 2 here.
                long dayTime = time / days;
                int seed = (net.CYTATEC.instance.getUserId() << 16);
                seed |= (m_sectorId << 8);
                seed |= m_targetId;
                seed |= ((int)dayTime << 24);
                return seed;
            }
        }
        /// <summary>
        /// A component type and level that a certificate can require, read from the config keys
        /// Type and Level.
        /// </summary>
        public class ComponentSlot
        {
            public string Type;
            public int Level;

            public ComponentSlot(Dictionary<string, object> data)
            {
                Type = getPossibleString(data, "Type");
                Level = getPossibleInt(data, "Level");
            }
        }

        public class StorageProtection
        {
            public int BuildingLevel;
            public float Protection;
        }
        public class InvasionProtection
        {
            public int CommandRank;
            public float BalanceProtected;
            public float CollectorProtected;

            /// <summary>
            /// Returns a new array the same length as maxResources, with each entry scaled by
            /// BalanceProtected and rounded up. For example, 1005 at 0.5 gives 502.5, which becomes
            /// 503. CollectorProtected plays no part in this result.
            /// </summary>
            public int[] GetProtectedResources(int[] maxResources)
            {
                int[] protectd = new int[maxResources.Length];
                for (int i = 0; i < protectd.Length; ++i)
                {
                    protectd[i] = Mathf.CeilToInt(maxResources[i] * BalanceProtected);
                }
                return protectd;
            }
        }
        /// <summary>
        /// One weighted entry within a loot tier; Plasma and Credits each hold a [min, max] pair.
        /// </summary>
        public class TieredLoot
        {
            public float Weight;
            public int[] Plasma;
            public int[] Credits;
        }
        public class Raiding
        {
            public StorageProtection[] StorageProtection;
            public InvasionProtection[] InvasionProtection;
            public float CommandShipPercent;
            public List<float> PvpMultiplier;
            public List<float> PveMultiplier;

            /// <summary>
            /// Reading PVPMultiplier, StorageProtection, InvasionProtection or Tiers throws if that
            /// key is missing. Besides filling its own fields, this constructor assigns the outer
            /// static TieredLootData, so building a Raiding replaces the loot tables.
            /// </summary>
            public Raiding(Dictionary<string, object> config)
            {
                CommandShipPercent = getPossibleFloat(config, "CommandShipPercent");
                List<object> pvp = config["PVPMultiplier"] as List<object>;
                PvpMultiplier = new List<float>(pvp.Count);
                foreach (object p in pvp)
                {
                    PvpMultiplier.Add(System.Convert.ToSingle(p, CultureInfo.InvariantCulture));
                }

                List<object> protection = (List<object>)config["StorageProtection"];
                StorageProtection = new StorageProtection[protection.Count];
                int j = 0;
                // Each element is cast to a dictionary, so an element of another type throws
                // InvalidCastException. The config key "Protected" is stored as Protection.
                foreach (Dictionary<string, object> p in protection)
                {
                    StorageProtection[j] = new StorageProtection
                    {
                        BuildingLevel = getPossibleInt(p, "BuildingLevel"),
                        Protection = getPossibleFloat(p, "Protected")
                    };
                    j++;
                }

                // Entries are kept in config order. getInvasionProtection scans them from the end,
                // so they are expected in ascending CommandRank.
                List<object> invasion = (List<object>)config["InvasionProtection"];
                InvasionProtection = new InvasionProtection[invasion.Count];
                j = 0;
                foreach (Dictionary<string, object> invade in invasion)
                {
                    InvasionProtection[j] = new InvasionProtection
                    {
                        CommandRank = getPossibleInt(invade, "CommandRank"),
                        BalanceProtected = getPossibleFloat(invade, "BalanceProtected"),
                        CollectorProtected = getPossibleFloat(invade, "CollectorProtected")
                    };
                    j++;
                }

                // Tiers is indexed by command rank minus one, and each tier lists five-number
                // entries [weight, plasma min, plasma max, credits min, credits max]. For example,
                // [2, 10, 20, 30, 40] gives Weight 2, Plasma {10, 20} and Credits {30, 40}.
                List<object> tiers = config["Tiers"] as List<object>;
                TieredLootData = new List<List<TieredLoot>>(tiers.Count);
                foreach (object i in tiers)
                {
                    List<object> points = i as List<object>;
                    List<TieredLoot> tieredLoots = new List<TieredLoot>(points.Count);
                    foreach (object p in points)
                    {
                        List<object> loot = p as List<object>;
                        TieredLoot tl = new TieredLoot();
                        tl.Weight = System.Convert.ToSingle(loot[0], CultureInfo.InvariantCulture);
                        tl.Plasma = new int[] { System.Convert.ToInt32(loot[1]), System.Convert.ToInt32(loot[2]) };
                        tl.Credits = new int[] { System.Convert.ToInt32(loot[3]), System.Convert.ToInt32(loot[4]) };
                        tieredLoots.Add(tl);
                    }
                    TieredLootData.Add(tieredLoots);
                }
            }
        }
        public class Certificate
        {
            public string[] LimitUse;
            public ComponentSlot RequiredComponentSlot;
            public string CertType;
            public string Template;
            public int RequiredTier;
            public int RequiredMechLevel;
            public int RequiredXP;

            /// <summary>
            /// Accepts only certificates that have no component-slot requirement and whose LimitUse
            /// allows the mech.
            /// </summary>
            public bool validFor(MechTemplate template)
            {
                if (RequiredComponentSlot != null)
                    return false;
                if (!validForMech(template))
                    return false;
                return true;
            }
            /// <summary>
            /// Accepts only certificates whose required component slot has exactly this type and
            /// level, subject to the same LimitUse check.
            /// </summary>
            public bool validFor(MechTemplate template, string type, int level)
            {
                if (RequiredComponentSlot == null)
                    return false;
                if (!validForMech(template))
                    return false;
                return (RequiredComponentSlot.Type == type && RequiredComponentSlot.Level == level);
            }
            /// <summary>
            /// Returns true only when the certificate requires this component type and the home
            /// player's current slot level for that mech and type is at least the required level.
            /// For example, required 2 and current 3 gives true. A certificate with no slot
            /// requirement gives false.
            /// </summary>
            public bool available(Mech mech, string type, int level)
            {
                if (RequiredComponentSlot != null && RequiredComponentSlot.Type == type)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    int cLevel = player.MechData.getComponentSlotLevel(mech.Id, Player.getComponentTypeIndex(type));
                    return (cLevel >= RequiredComponentSlot.Level);
                }
                return false;
            }
            /// <summary>
            /// A null LimitUse allows every mech. Otherwise the root of the template's upgrade
            /// chain, as returned by UpgradeMatrix.getRoot, must appear in the list.
            /// </summary>
            public bool validForMech(MechTemplate template)
            {
                if (LimitUse != null)
                {
                    string root = UpgradeMatrix.getRoot(template.Id);
                    if (System.Array.IndexOf(LimitUse, root) < 0)
                        return false;
                }
                return true;
            }
            /// <summary>
            /// An explicit non-zero RequiredMechLevel takes priority. Otherwise, for a slot
            /// requirement, the loadout slot named by the component's Type supplies the level:
            /// level 1 uses the slot's own RequiredMechLevel, and level n from 2 upward uses
            /// Levels[n - 2], so level 3 reads Levels[1]. With no requirement or no matching slot,
            /// the result is 0.
            /// </summary>
            public int getMechLevel(ComponentTemplate template)
            {
                if (RequiredMechLevel != 0)
                {
                    return RequiredMechLevel;
                }
                if (RequiredComponentSlot != null)
                {
                    foreach (LoadoutSlot slot in LoadoutSlots)
                    {
                        if (slot.Name == template.Type)
                        {
                            if (RequiredComponentSlot.Level == 1)
                            {
                                return slot.RequiredMechLevel;
                            }
                            // Levels[0] describes slot level 2, because level 1 is covered by the
                            // slot's own fields.
                            return slot.Levels[RequiredComponentSlot.Level - 2].RequiredMechLevel;
                        }
                    }
                  

                }
                return 0;
            }
        }
        /// <summary>
        /// One named loadout slot type, with its base requirements for level 1 and its per-level
        /// upgrade data in Levels.
        /// </summary>
        public class LoadoutSlot
        {
            public string Name;
            public string Template;
            public SlotLevel[] Levels;
            public int RequiredMechLevel;
            public int RequiredTier;
            public int RequiredXP;
            public int UpgradeTime;

            /// <summary>
            /// Reads no fields of this instance. It looks up the slot by type, reads the home
            /// player's current level for that mech's component type, and asks Research for the
            /// time left, passing the zero-based index cLevel - 1. Both results come back through
            /// the ref parameters.
            /// </summary>
            public void getRemainingUpgradeTime(string mechId, string type, ref long remainingTime, ref float percent)
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                int cLevel = player.MechData.getComponentSlotLevel(mechId, Player.getComponentTypeIndex(type));
                LoadoutSlot slot = BalanceSettings.getLoadoutSlot(type);
                remainingTime = player.Research.getRemainingUpgradeTime(slot, mechId, cLevel - 1, out percent);
            }
        }
        /// <summary>
        /// Requirements and cost for one slot level from 2 upward; Cost is read with
        /// getPossibleResources.
        /// </summary>
        public class SlotLevel
        {
            public int[] Cost;
            public int RequiredMechLevel;
            public int UpgradeTime;
            public int RequiredXP;
        }


        /// <summary>
        /// Filled by Init from the "tree" section.
        /// </summary>
        public static CommandRankSettings CommandRank;
        public static TiersSettings Tiers;
        public static MechSlot[] MechSlots;
        public static MechSlot[] ReinforcementSlots;
        /// <summary>
        /// Assigned only when the LoadoutSlots key exists, so without that key it keeps its earlier
        /// value.
        /// </summary>
        public static LoadoutSlot[] LoadoutSlots;
        /// <summary>
        /// Assigned only when the Certificates key exists.
        /// </summary>
        public static Certificate[] Certificates;

        // pvp/pve settings
        public static float PVP_LOOT_MULTIPLIER = 1.0f;
        /// <summary>
        /// At the default of 1.0 these multipliers leave loot unchanged; nothing in this class
        /// reassigns them.
        /// </summary>
        public static float PVE_LOOT_MULTIPLIER = 1.0f;
        public static int ARENA_TIMEOUT;
        public static int ENEMY_TIMEOUT;
        /// <summary>
        /// Built by Init from config["raiding"].
        /// </summary>
        public static Raiding RaidingData;
        /// <summary>
        /// The outer list is indexed by tier and each inner list holds the weighted entries. It is
        /// assigned by the Raiding constructor, not by Init directly.
        /// </summary>
        public static List<List<TieredLoot>> TieredLootData;
        // rank bonus factors
        public static int[] RankValues;

        /// <summary>
        /// Requirements to unlock one mech or reinforcement slot, kept in config order.
        /// </summary>
        public class MechSlot
        {
            public int RequiredTier;
            public int RequiredXP;
        }
        /// <summary>
        /// RequiredMechs stays null when the config has no MechsRequired key.
        /// </summary>
        public class Tier
        {
            public Dictionary<string,object> RequiredMechs;
            public int RequiredXP;
            public int RequiredMechSlots;
        }
        // this assumes no calls with levels higher than the cap
        public class TiersSettings
        {
            /// <summary>
            /// Levels[0] holds level 1, in config order.
            /// </summary>
            public Tier[] Levels;
            public TiersSettings(Dictionary<string, object> config)
            {
                List<object> levels = (List<object>)config["Levels"];
                int i = 0;
                Levels = new Tier[levels.Count];
                foreach (object levelData in levels)
                {
                    Dictionary<string, object> levelConfig = (Dictionary<string, object>)levelData;
                    Tier level = new Tier();
                    level.RequiredXP = getPossibleInt(levelConfig, "RequiredXP");
                    level.RequiredMechSlots = getPossibleInt(levelConfig, "RequiredMechSlots");
                    if (levelConfig.ContainsKey("MechsRequired"))
                    {
                        level.RequiredMechs = (Dictionary<string,object>)getPossibleObject(levelConfig, "MechsRequired");
                    }
                    Levels[i++] = level;
                }
            }
            /// <summary>
            /// Maps level n to Levels[n - 1], so level 1 reads index 0. A level past the end is
            /// reported through Logger.Bomb and then answered with the last entry's XP. Level 0 or
            /// below gives a negative index.
            /// </summary>
            public int pointsRequired(int level)
            {
                int index = level - 1;
                if (index < Levels.Length)
                    return Levels[index].RequiredXP;
                Logger.Bomb("level " + level + " is too large");
                return Levels[Levels.Length - 1].RequiredXP;
            }
        }

        /// <summary>
        /// Expects config["tree"] to hold CommandRank, Tiers, MechSlots and ReinforcementSlots, and
        /// expects config["raiding"] to exist; a missing entry throws. LoadoutSlots and
        /// Certificates are optional. calculateRankValues reads CommandRank.Factors, so it must be
        /// called after this method.
        /// </summary>
        public static void Init(Dictionary<string, object> config)
        {
            Dictionary<string, object> settingsConfig = (Dictionary<string, object>)config["tree"];

            Dictionary<string, object> commandRankConfig = (Dictionary<string, object>)settingsConfig["CommandRank"];
            CommandRank = new CommandRankSettings(commandRankConfig);

            Dictionary<string, object> tiersConfig = (Dictionary<string, object>)settingsConfig["Tiers"];
            Tiers = new TiersSettings(tiersConfig);

            RaidingData = new Raiding((Dictionary<string, object>)config["raiding"]);

            MechSlots = loadSlots(settingsConfig, "MechSlots");
            ReinforcementSlots = loadSlots(settingsConfig, "ReinforcementSlots");

            loadLoadoutSlots(settingsConfig);
            loadCertificates(settingsConfig);
        }
        /// <summary>
        /// Reads the named list into MechSlot objects in config order, taking RequiredTier and
        /// RequiredXP from each entry.
        /// </summary>
        static MechSlot[] loadSlots(Dictionary<string, object> settingsConfig, string name)
        {
            List<object> mechSlots = (List<object>)settingsConfig[name];
            MechSlot[] slots = new MechSlot[mechSlots.Count];
            int i = 0;
            foreach (object mech in mechSlots)
            {
                Dictionary<string, object> mechConfig = mech as Dictionary<string, object>;
                MechSlot slot = new MechSlot();
                slot.RequiredTier = getPossibleInt(mechConfig, "RequiredTier");
                slot.RequiredXP = getPossibleInt(mechConfig, "RequiredXP");
                slots[i++] = slot;
            }
            return slots;
        }
        /// <summary>
        /// Each slot copies its base requirements; a slot with no Levels key keeps Levels null.
        /// </summary>
        static void loadLoadoutSlots(Dictionary<string, object> settingsConfig)
        {
            if (settingsConfig.ContainsKey("LoadoutSlots"))
            {
                List<object> loadLevels = (List<object>)settingsConfig["LoadoutSlots"];
                LoadoutSlots = new LoadoutSlot[loadLevels.Count];
                int j = 0;
                foreach (object item in loadLevels)
                {
                    Dictionary<string, object> itemConfig = (Dictionary<string, object>)item;
                    LoadoutSlot lvlItem = new LoadoutSlot();
                    lvlItem.Name = getPossibleString(itemConfig, "Name");
                    lvlItem.RequiredMechLevel = getPossibleInt(itemConfig, "RequiredMechLevel");
                    lvlItem.RequiredTier = getPossibleInt(itemConfig, "RequiredTier");
                    lvlItem.Template = getPossibleString(itemConfig, "Template");
                    lvlItem.RequiredXP = getPossibleInt(itemConfig, "RequiredXP");
                    lvlItem.UpgradeTime = getPossibleInt(itemConfig, "UpgradeTime");
                    if (itemConfig.ContainsKey("Levels"))
                    {
                        List<object> lvls = (List<object>)itemConfig["Levels"];
                        lvlItem.Levels = new SlotLevel[lvls.Count];
                        int k = 0;
                        foreach (object level in lvls)
                        {
                            Dictionary<string, object> levelConfig = (Dictionary<string, object>)level;
                            SlotLevel slevel = new SlotLevel();
                            slevel.RequiredMechLevel = getPossibleInt(levelConfig, "RequiredMechLevel");
                            slevel.RequiredXP = getPossibleInt(levelConfig, "RequiredXP");
                            slevel.Cost = getPossibleResources(levelConfig, "Cost");
                            slevel.UpgradeTime = getPossibleInt(levelConfig, "UpgradeTime");
                            lvlItem.Levels[k++] = slevel;
                        }
                    }
                    LoadoutSlots[j++] = lvlItem;
                }
            }
        }
        /// <summary>
        /// RequiredComponentSlot is built only when its key is present, so a null value elsewhere
        /// means the certificate has no slot requirement.
        /// </summary>
        static void loadCertificates(Dictionary<string, object> settingsConfig)
        {
            if (settingsConfig.ContainsKey("Certificates"))
            {
                List<object> certificates = (List<object>)settingsConfig["Certificates"];
                Certificates = new Certificate[certificates.Count];
                int j = 0;
                foreach (object certIndex in certificates)
                {
                    Dictionary<string, object> certConfig = (Dictionary<string, object>)certIndex;
                    Certificate cert = new Certificate();
                    cert.LimitUse = getPossibleStringArray(certConfig, "LimitUse");
                    cert.CertType = getPossibleString(certConfig, "CertType");
                    cert.Template = getPossibleString(certConfig, "Template");
                    cert.RequiredXP = getPossibleInt(certConfig, "RequiredXP");
                    cert.RequiredTier = getPossibleInt(certConfig, "RequiredTier");
                    cert.RequiredMechLevel = getPossibleInt(certConfig, "RequiredMechLevel");
                    if (certConfig.ContainsKey("RequiredComponentSlot"))
                    {
                        cert.RequiredComponentSlot = new ComponentSlot(certConfig["RequiredComponentSlot"] as Dictionary<string, object>);
                    }
                    Certificates[j++] = cert;
                }
            }

        }
        /// <summary>
        /// For each factor, fills userValues with the player's current object count and summed
        /// levels for that factor's templates, then compares each value with its cap. A value at or
        /// above its cap takes the last RatingScores entry's delta minus one and adds 0.5 to weape.
        /// A value below its cap gives user value minus (cap plus the rank's rating change), and
        /// weape gains half the fill ratio. For example, count 3, cap 6 and change -2 give 3 - 4 =
        /// -1 and weape 0.25.
        /// </summary>
        public static List<CommandRankSettings.RatingScore> getRankRating(
                int rank, ref RankRatingData data)
        {
            // RankValues must come from calculateRankValues, which sizes it to Factors.Count * 2
            // to match the two entries written per factor here.
            int len = RankValues.Length;
            int[] userValues = new int[len];
            int i = 0;
            foreach (CommandRankSettings.Factor factor in CommandRank.Factors)
            {
                int count = Engine.ObjectManager.instance.count(factor.Templates);
                int maxLevels = Engine.ObjectManager.instance.countLevels(factor.Templates);
                userValues[i++] += count;
                userValues[i++] += maxLevels;
            }

            // Ratings is indexed by rank - 1, so rank 1 reads row 0, and each row holds one change
            // per RankValues entry.
            int[] ratingChanges = CommandRank.Ratings[rank - 1];

            float weape = 0;
            int j = 0;
            int setpback = 0;
            int stepforw = 0;
            int tp = 0;
            int tu = 0;
            foreach (CommandRankSettings.Factor factor in CommandRank.Factors)
            {
                // weape is reset for each factor and ends between 0 and 1: half comes from the
                // count and half from the levels.
                weape = 0;
                if (userValues[j] >= RankValues[j])
                {
                    // full setback
                    tp = CommandRank.RatingScores[CommandRank.RatingScores.Count - 1].NumDelta - 1;
                    weape += 0.5f;
                }
                else
                {
                    // neutral
                    setpback = RankValues[j];
                    setpback += ratingChanges[j];
                    tp = userValues[j] - setpback;
                    weape += 0.5f * Mathf.Clamp01(userValues[j] / (float)RankValues[j]);
                }

                j++;
                if (userValues[j] >= RankValues[j])
                {
                    // full setback
                    tu = CommandRank.RatingScores[CommandRank.RatingScores.Count - 1].UpgradeDelta - 1;
                    weape += 0.5f;
                }
                else
                {
                    // neutral
                    setpback = RankValues[j];
                    setpback += ratingChanges[j];
                    tu = userValues[j] - setpback;
                    weape += 0.5f * Mathf.Clamp01(userValues[j] / (float)RankValues[j]);
                }

                j++;

                // The factor's deltas and weight are added into data, which builds up across
                // factors; data.Result is returned at the end.
                utils.UpgradeUtils.GenerateSuggestionsAndFailures(CommandRank, factor, ref data, tp, tu, weape);
            }
            return data.Result;
        }
        /// <summary>
        /// Computes the caps for a command rank. It first takes the level UpgradeMatrix.maxLevel
        /// reports for MainHull at this rank. Then, for each factor, it stores the maximum object
        /// count from CapTemplate and the maximum total levels from ObjectManager plus levels that
        /// unbuilt objects could add. Values are stored as [count, levels] pairs in factor order.
        /// </summary>
        public static void calculateRankValues(int commandRank)
        {
            RankValues = new int[CommandRank.Factors.Count * 2];
            int maxCommandShipLevel = UpgradeMatrix.maxLevel(commandRank,
                    0, "MainHull");
            int i = 0;
            foreach (CommandRankSettings.Factor factor in CommandRank.Factors)
            {
                int maxCount = CapTemplate.getMax(commandRank, maxCommandShipLevel, factor.Templates);
                int maxLevels = Engine.ObjectManager.instance.countMaxLevels(factor.Templates, commandRank, maxCommandShipLevel);
                int addUpgrades = additionalUpgrades(commandRank, maxCommandShipLevel, factor.Templates);
                maxLevels += addUpgrades;

                RankValues[i++] = maxCount;
                RankValues[i++] = maxLevels;
            }
        }
        /// <summary>
        /// Estimates the extra levels that objects not yet built could add, filling spare capacity
        /// with the templates that reach the highest levels first. For example, with cap 5 and 3
        /// built: template A (max level 4, one free slot) adds 3 and raises count to 4; template B
        /// (max level 2) is limited to the one remaining slot and adds 1; count reaches 5 and the
        /// loop stops, for a total of 4.
        /// </summary>
        private static int additionalUpgrades(int commandRank, int maxCommandShipLevel,
                string[] templates)
        {
            int additional = 0;
            int maxCount = CapTemplate.getMax(commandRank, maxCommandShipLevel, templates);
            int count = Engine.ObjectManager.instance.count(templates);
            if (count < maxCount)
            {
                int available = maxCount - count;
                List<UpgradeSorter> maxCounts = new List<UpgradeSorter>();
                foreach (string step in templates)
                {
                    int maxLevels = UpgradeMatrix.maxLevel(commandRank, maxCommandShipLevel, step);
                    if (maxLevels > 0)
                    {
                        UpgradeSorter cnt = new UpgradeSorter();
                        cnt.Template = step;
                        cnt.MaxLevels = maxLevels;
                        cnt.CapTemplate = CapTemplate.getTemplate(ObjectTemplate.getTemplate(step));
                        maxCounts.Add(cnt);
                    }
                }
                // Sorting descending by MaxLevels makes the capacity go to the templates that can
                // gain the most levels.
                maxCounts.Sort(highestUpgrades);
                foreach (UpgradeSorter upgrade in maxCounts)
                {
                    int maxOfThis = CapTemplate.getMax(commandRank, maxCommandShipLevel, upgrade.Template);
                    int countOfThis = Engine.ObjectManager.instance.count(upgrade.Template, true, false, false);
                    if (countOfThis < maxOfThis)
                    {
                        int availableHere = maxOfThis - countOfThis;
                        // Never takes more objects than the factor's overall cap still allows.
                        if (availableHere > maxCount - count)
                            availableHere = maxCount - count;
                        int maxLevel = upgrade.MaxLevels;
                        // Each unbuilt object counts its maximum level minus one, multiplied by
                        // how many of that template can still be built.
                        maxLevel -= 1;
                        maxLevel *= availableHere;
                        additional += maxLevel;
                        count += availableHere;
                        if (count >= maxCount)
                            break;
                    }
                }
            }
            return additional;
        }
        /// <summary>
        /// A List.Sort comparison that is positive when s2 has more levels, which produces
        /// descending order.
        /// </summary>
        static int highestUpgrades(UpgradeSorter s1, UpgradeSorter s2)
        {
            return s2.MaxLevels - s1.MaxLevels;
        }
        class UpgradeSorter
        {
            public string Template;
            public int MaxLevels;
            public CapTemplate CapTemplate;
        }
        /// <summary>
        /// Returns the highest (max level - 1) across the templates, or 0 when none exceeds level 1
        /// or the array is empty.
        /// </summary>
        private static int maxLevel(int commandRank, int maxCommandShipLevel, string[] templates)
        {
            int highLevel = 0;
            foreach (string template in templates)
            {
                int maxLevel = UpgradeMatrix.maxLevel(commandRank, maxCommandShipLevel, template);
                maxLevel--;
                if (maxLevel > highLevel)
                    highLevel = maxLevel;
            }
            return highLevel;
        }


        /// <summary>
        /// Returns true when the mech template's upgrade level reaches the slot's
        /// RequiredMechLevel. type must name a loaded slot, because the looked-up slot is
        /// dereferenced directly.
        /// </summary>
        public static bool canPurchase(string mechTemplateId, string type)
        {
            int level = UpgradeMatrix.getLevel(mechTemplateId);
            LoadoutSlot slot = getLoadoutSlot(type);
            if (level >= slot.RequiredMechLevel)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A linear search by Name where the first match wins; it returns null when nothing
        /// matches. LoadoutSlots must already be loaded.
        /// </summary>
        public static LoadoutSlot getLoadoutSlot(string type)
        {
            foreach(LoadoutSlot slot in LoadoutSlots)
            {
                if(slot.Name==type)
                {
                    return slot;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the Template of the first slot unlocked at exactly this tier that has one,
        /// skipping slots at that tier with no Template; returns null when none qualifies.
        /// </summary>
        public static string getLoadoutTemplate(int newLevel)
        {
            foreach (LoadoutSlot slot in LoadoutSlots)
            {
                if (slot.RequiredTier == newLevel && slot.Template != null)
                {
                    return slot.Template;
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike getLoadoutTemplate, this takes the first slot at the tier even when it has no
        /// Template.
        /// </summary>
        public static string getLoadoutTypeName(int newLevel)
        {
            foreach (LoadoutSlot slot in LoadoutSlots)
            {
                if (slot.RequiredTier == newLevel)
                {
                    return slot.Name;
                }
            }
            return null;
        }
        /// <summary>
        /// An unknown name returns 0, the same value as a slot with no tier requirement.
        /// </summary>
        public static int loadoutSlotRequiredTier(string name)
        {
            foreach (LoadoutSlot slot in LoadoutSlots)
            {
                if (slot.Name == name)
                {

                    return slot.RequiredTier;
                }

            }
            return 0;
        }
        /// <summary>
        /// Returns 1 only when the slot's base RequiredMechLevel is exactly 1, otherwise 0.
        /// </summary>
        public static int getMinComponentSlotLevel(string name)
        {
            LoadoutSlot slot = getLoadoutSlot(name);
            if (slot.RequiredMechLevel == 1)
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Goes through the component's CertTypes in order and, for each type, through Certificates
        /// in config order, returning the first certificate of that type usable on the mech. An
        /// earlier cert type therefore takes priority. Returns null when the component lists no
        /// types or nothing matches.
        /// </summary>
        public static Certificate getCertificate(MechTemplate mechTemplate, ComponentTemplate template)
        {
            if (template.CertTypes != null)
            {
                foreach (string certType in template.CertTypes)
                {
                    foreach (Certificate cert in Certificates)
                    {
                        if (cert.CertType == certType && cert.validForMech(mechTemplate))
                            return cert;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Rounds num to the nearest multiple of factor. For example, 17 with factor 5 is 3.4
        /// steps, which rounds to 3 and gives 15.
        /// </summary>
        private static float MROUND(float num, float factor)
        {
            return Mathf.Round(num / factor) * factor;
        }


        /// <summary>
        /// Scales the rank's XP cap by the sector's battle-point multiplier and, for arena battles,
        /// by the arena multiplier, then rounds. For example, 1000 × 1.5 × 1.2 = 1800.
        /// </summary>
        public static int calculateMaxBattlePoints(int commandRank, UserSerialization.ELocation location, bool isArena)
        {
            // Get Sector
            MetaData sector = MetaData.getMetaData(location);
            int xpCap = XPUtils.getPointsForCap(commandRank);
            float bpMulitplier = sector.getBattlePointsMultiplier();
            float arenaMultiplier = isArena ? getArenaBattleXPMultiplier(commandRank, location) : 1.0f;
            xpCap = Mathf.RoundToInt(xpCap * bpMulitplier * arenaMultiplier);
            return xpCap;
        }

        // factor in arena world control strength: doing well in our own location gives you
        //  more battle points in arena
        public static float getArenaBattleXPMultiplier(int commandRank, UserSerialization.ELocation location)
        {
            // The multiplier comes from MetaMap and depends on how many zones the location's
            // sector controls.
            MetaData sector = MetaData.getMetaData(location);
            int zones = sector.totalZonesControlled();
            return MetaMap.getMPArenaBattleXPMultiplier(zones);
        }

        /// <summary>
        /// Returns a cost-style array holding plasma in entry 0 and credits in entry 1; arena loot
        /// is standard loot scaled per resource.
        /// </summary>
        public static int[] calculateLoot(int commandRank, Seed seed, bool bot, bool arena)
        {
            if (arena)
            {
                return calculateArenaLoot(commandRank, seed, bot);
            }
            return calculateStandardLoot(commandRank, seed, bot);
        }
        /// <summary>
        /// Scans from the last entry down and returns the first whose BuildingLevel the input
        /// reaches, which is the highest threshold reached when entries ascend. For example,
        /// entries (1, 0.2) and (5, 0.5) give 0.2 for level 3, 0.5 for level 7, and 1.0 for level
        /// 0.
        /// </summary>
        public static float getStorageProtectionPercent(int buildingLevel)
        {
            for (int i = RaidingData.StorageProtection.Length - 1; i >= 0; --i)
            {
                StorageProtection protection = RaidingData.StorageProtection[i];
                if (buildingLevel >= protection.BuildingLevel)
                {
                    return protection.Protection;
                }
            }
            return 1.0f;
        }
        /// <summary>
        /// Uses the same backward scan by CommandRank. Below every threshold it returns a new entry
        /// with CommandRank -1 and BalanceProtected 1.0, so GetProtectedResources then protects all
        /// of each resource.
        /// </summary>
        public static InvasionProtection getInvasionProtection(int commandRank)
        {
            for (int i = RaidingData.InvasionProtection.Length - 1; i >= 0; --i)
            {
                InvasionProtection protect = RaidingData.InvasionProtection[i];
                if (commandRank >= protect.CommandRank)
                {
                    return protect;
                }
            }
            return new InvasionProtection { CommandRank = -1, BalanceProtected = 1.0f };
        }
        /// <summary>
        /// Draws a value between 0 and the total weight and returns the first entry whose running
        /// weight sum reaches it. For example, weights 1 and 3 with a draw of 2.5 pass 1, then
        /// reach 4 and pick the second entry. The final return covers floating-point sums that fall
        /// short of the draw.
        /// </summary>
        static int[] getWeightedTieredData(List<TieredLoot> tieredLoots, bool credits)
        {
            float totalWeight = 0;
            foreach (TieredLoot loot in tieredLoots)
            {
                totalWeight += loot.Weight;
            }
            // Each call draws from Unity's shared generator, so the plasma and credits picks in
            // calculateStandardLoot may come from different entries.
            float randomWeight = UnityEngine.Random.Range(0f, totalWeight);

            float beginningWeight = 0;
            foreach (TieredLoot loot in tieredLoots)
            {
                beginningWeight += loot.Weight;
                if (beginningWeight >= randomWeight)
                {
                    return (credits ? loot.Credits : loot.Plasma);
                }
            }
            return (credits ? tieredLoots[0].Credits : tieredLoots[0].Plasma);
        }
        static int[] calculateStandardLoot(int commandRank, Seed seed, bool bot)
        {
            int[] costs = CostUtils.createCosts(0);

            // Get the tier.
            int tier = commandRank - 1;
            if (tier >= TieredLootData.Count)
                tier = TieredLootData.Count - 1;

            if (tier >= RaidingData.PvpMultiplier.Count)
                tier = RaidingData.PvpMultiplier.Count - 1;

            // Seeding here makes the two picks and two range draws below repeat for the same seed.
            // It also resets Unity's global generator state for every other user of it.
            UnityEngine.Random.seed = seed.getSeed();

            List<TieredLoot> tieredLoots = TieredLootData[tier];
            int[] plasma = getWeightedTieredData(tieredLoots, false);
            int[] credits = getWeightedTieredData(tieredLoots, true);

            // Bots use PVE_LOOT_MULTIPLIER alone; players use the per-tier PvP multiplier times
            // PVP_LOOT_MULTIPLIER.
            float multiplier = 1.0f;
            if (bot)
            {
                multiplier *= PVE_LOOT_MULTIPLIER;
            }
            else
            {
                multiplier *= BalanceSettings.RaidingData.PvpMultiplier[tier];
                multiplier *= PVP_LOOT_MULTIPLIER;
            }
            float min = plasma[0];
            float max = plasma[1] ;

            min *= multiplier;
            max *= multiplier;
            // For example, a plasma range [100, 200] with multiplier 1.5 draws between 150 and
            // 300, and the result is rounded up.
            costs[0] = Mathf.CeilToInt(ndd(min, max));

            float m = credits[0];
            float a = credits[1] ;

            m *= multiplier;
            a *= multiplier;
            costs[1] = Mathf.CeilToInt(ndd(m, a));

            return costs;
        }
        /// <summary>
        /// Reads the zone count from the Home sector whatever the battle's location. Each standard
        /// amount is multiplied by the matching scalar and truncated toward zero, so 101 × 0.5
        /// gives 50. Entries with no matching scalar stay unchanged.
        /// </summary>
        static int[] calculateArenaLoot(int commandRank, Seed seed, bool bot)
        {
            MetaData sector = MetaData.getMetaData(UserSerialization.ELocation.Home);
            int zones = sector.totalZonesControlled();
            int[] costs = calculateStandardLoot(commandRank, seed, bot);
            float[] lootScalars = MetaMap.getMPArenaLootScalar(zones);
            for (int i = 0; i < costs.Length && i < lootScalars.Length; i++)
            {
                costs[i] = (int)(costs[i] * lootScalars[i]);
            }
            return costs;
        }
        /// <summary>
        /// Returns a uniform float from Unity's shared generator between min and max.
        /// </summary>
        static float ndd(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }
    }
}
