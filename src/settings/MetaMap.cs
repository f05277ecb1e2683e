using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Engine;
using metaMap;
using world;
using utils;

namespace settings
{
    /// <summary>
    /// The meta map read from the "metaMap" section of the config: its zones, its sectors (where
    /// each sits on the hex grid, the state it starts in, its rewards, operation and challenges),
    /// the operations with their levels, the challenges, and the map-wide values (arena timeout,
    /// attack cost, arena multipliers, the smuggler unlock).
    /// A sector id carries its zone in the upper 16 bits: 0x00010003 is sector 3 of zone 1.
    /// </summary>
    public class MetaMap : SettingsReader
    {
        public enum OperationInfluence
        {
            Attack,
            Defense,
        }

        /// <summary>
        /// One item a sector gives: a component, structure or mech template id, or a prefab.
        /// </summary>
        public class Reward
        {
            public string Item;
            public int Count;
        }

        /// <summary>
        /// A prefab stamped onto the planet's terrain at a hex position of its zone.
        /// </summary>
        public class ZoneDecal
        {
            public string Prefab;
            public Vector2 Position;
        }

        public class Zone
        {
            public int Id;
            public string Name;
            /// <summary>
            /// Which of the eight temperate bands of the terrain the zone's sectors are painted with.
            /// </summary>
            public int Terrain;
            public List<ZoneDecal> Decals;
        }

        public class Sector
        {
            public int Id;
            public string Name;
            public Vector2 Position;
            /// <summary>
            /// The state key (SectorAI.STATE_*) with its data that the sector starts in, until the
            /// player's meta data holds another.
            /// </summary>
            public string State;
            public string TerrainTemplate;
            public float TemperateScalar;
            public List<Reward> Rewards;
            /// <summary>
            /// Extra rewards by the id of the enemy player who holds the sector.
            /// </summary>
            public Dictionary<int, List<Reward>> EnemyRewards;
            public string Operation;
            public string[] Challenges;
            /// <summary>
            /// Seconds that a scan of the sector, a claim of it once won, and the cooldown after
            /// a lost battle on it take.
            /// </summary>
            public long ScanTime;
            public long ClaimTime;
            public long Cooldown;

            /// <summary>
            /// The prefab of the sector's operation, or null when it runs none.
            /// </summary>
            public string operationModelURL()
            {
                if (Operation != null && Operations.ContainsKey(Operation))
                {
                    return Operations[Operation].Model;
                }

                return null;
            }
        }

        public class Operation
        {
            /// <summary>
            /// What an operation gives at one level. Only one kind of gain is set on a level:
            /// resources each Duration, a battle point multiplier, or an influence multiplier.
            /// </summary>
            public class Level
            {
                public long Duration;
                public int[] Reward;
                public float XpBoost;
                public float InfluenceAttackBoost;
                public float InfluenceDefenseBoost;
                public int RequiredCommandRank;
                /// <summary>
                /// The price of upgrading from this level to the next.
                /// </summary>
                public int[] UpgradeCost;
            }

            public string Id;
            public string Model;
            public long UpgradeDuration;
            public List<Level> Levels;
        }

        public class Challenge
        {
            public string Id;
            public string Desc;
            public string GatedMessage;
            /// <summary>
            /// The mech template that the challenge is fought with and unlocks.
            /// </summary>
            public string Mech;
            /// <summary>
            /// The mech templates the challenge fixes in the hangar's slots, or null when the
            /// player picks them.
            /// </summary>
            public string[] Order;
            public int RequiredCommandRank;
            /// <summary>
            /// The zone of the sector that offers the challenge.
            /// </summary>
            public int Zone;
            public Vector3 RigPos;
            public Vector3 RigRot;
            public Vector3 RigScale;
        }

        public static Dictionary<int, Zone> Zones;
        public static Dictionary<int, Sector> Sectors;
        public static Dictionary<string, Operation> Operations;
        public static Dictionary<string, Challenge> Challenges;

        public static long ArenaTimeoutSeconds;

        public static string[] SmugglerUnlockItems;
        public static int[] SmuggerUnlockCost;
        public static int SmuggerUnlockPoints;

        private static List<int[]> m_attackCost;
        private static float[] m_arenaBattleXPMultiplier;
        private static List<float[]> m_arenaLootScalar;

        public static void Init(Dictionary<string, object> config)
        {
            if (!config.ContainsKey("metaMap"))
            {
                Logger.Crash("config does not contain metaMap data");
            }

            var data = (Dictionary<string, object>)config["metaMap"];

            ArenaTimeoutSeconds = getPossibleInt(data, "ArenaTimeoutSeconds");

            m_attackCost = new List<int[]>();
            if (data.ContainsKey("AttackCost"))
            {
                foreach (object cost in (List<object>)data["AttackCost"])
                {
                    m_attackCost.Add(getPossibleResources(cost));
                }
            }

            m_arenaBattleXPMultiplier = getPossibleFloatArray(data, "MPArenaBattleXPMultiplier") ?? new float[0];

            m_arenaLootScalar = new List<float[]>();
            if (data.ContainsKey("MPArenaLootScalar"))
            {
                foreach (object scalar in (List<object>)data["MPArenaLootScalar"])
                {
                    var values = (List<object>)scalar;
                    var scalars = new float[values.Count];
                    for (int i = 0; i < values.Count; i++)
                    {
                        scalars[i] = Convert.ToSingle(values[i], CultureInfo.InvariantCulture);
                    }
                    m_arenaLootScalar.Add(scalars);
                }
            }

            // Settings.promoOnReady may replace these three from an A/B test afterwards.
            if (data.ContainsKey("SmugglerUnlock"))
            {
                var smuggler = (Dictionary<string, object>)data["SmugglerUnlock"];
                SmugglerUnlockItems = getPossibleStringArray(smuggler, "Items") ?? new string[0];
                SmuggerUnlockCost = getPossibleResources(smuggler, "Cost");
                SmuggerUnlockPoints = getPossibleInt(smuggler, "BattlePointsCost");
            }

            Operations = new Dictionary<string, Operation>();
            if (data.ContainsKey("Operations"))
            {
                foreach (var kvp in (Dictionary<string, object>)data["Operations"])
                {
                    Operations[kvp.Key] = parseOperation(kvp.Key, (Dictionary<string, object>)kvp.Value);
                }
            }

            Challenges = new Dictionary<string, Challenge>();
            if (data.ContainsKey("Challenges"))
            {
                foreach (var kvp in (Dictionary<string, object>)data["Challenges"])
                {
                    Challenges[kvp.Key] = parseChallenge(kvp.Key, (Dictionary<string, object>)kvp.Value);
                }
            }

            Zones = new Dictionary<int, Zone>();
            if (data.ContainsKey("Zones"))
            {
                foreach (var kvp in (Dictionary<string, object>)data["Zones"])
                {
                    var zoneData = (Dictionary<string, object>)kvp.Value;
                    var zone = new Zone();
                    zone.Id = int.Parse(kvp.Key);
                    zone.Name = getPossibleString(zoneData, "Name");
                    zone.Terrain = getPossibleInt(zoneData, "Terrain");
                    zone.Decals = new List<ZoneDecal>();
                    if (zoneData.ContainsKey("Decals"))
                    {
                        foreach (object decalData in (List<object>)zoneData["Decals"])
                        {
                            var d = (Dictionary<string, object>)decalData;
                            zone.Decals.Add(new ZoneDecal
                            {
                                Prefab = getPossibleString(d, "Prefab"),
                                Position = getPossibleVector2(d, "Position")
                            });
                        }
                    }
                    Zones[zone.Id] = zone;
                }
            }

            Sectors = new Dictionary<int, Sector>();
            if (data.ContainsKey("Sectors"))
            {
                foreach (var kvp in (Dictionary<string, object>)data["Sectors"])
                {
                    var sector = parseSector(int.Parse(kvp.Key), (Dictionary<string, object>)kvp.Value);
                    Sectors[sector.Id] = sector;

                    if (sector.Challenges != null)
                    {
                        foreach (string challenge in sector.Challenges)
                        {
                            if (Challenges.ContainsKey(challenge))
                            {
                                Challenges[challenge].Zone = sector.Id >> 16;
                            }
                        }
                    }
                }
            }
        }

        private static Sector parseSector(int id, Dictionary<string, object> data)
        {
            var sector = new Sector();
            sector.Id = id;
            sector.Name = getPossibleString(data, "Name");
            sector.Position = getPossibleVector2(data, "Position");
            sector.State = getPossibleString(data, "State") ?? SectorAI.STATE_NONE;
            sector.TerrainTemplate = getPossibleString(data, "TerrainTemplate");
            sector.TemperateScalar = getPossibleFloat(data, "TemperateScalar");
            sector.Rewards = parseRewards(getPossibleObject(data, "Rewards"));
            sector.EnemyRewards = new Dictionary<int, List<Reward>>();
            if (data.ContainsKey("EnemyRewards"))
            {
                foreach (var kvp in (Dictionary<string, object>)data["EnemyRewards"])
                {
                    sector.EnemyRewards[int.Parse(kvp.Key)] = parseRewards(kvp.Value);
                }
            }
            sector.Operation = getPossibleString(data, "Operation");
            sector.Challenges = getPossibleStringArray(data, "Challenges");
            sector.ScanTime = getPossibleInt(data, "ScanTime");
            sector.ClaimTime = getPossibleInt(data, "ClaimTime");
            sector.Cooldown = getPossibleInt(data, "Cooldown");
            return sector;
        }

        private static List<Reward> parseRewards(object data)
        {
            var rewards = new List<Reward>();
            if (data != null)
            {
                foreach (object rewardData in (List<object>)data)
                {
                    var r = (Dictionary<string, object>)rewardData;
                    rewards.Add(new Reward
                    {
                        Item = getPossibleString(r, "Item"),
                        Count = getPossibleInt(r, "Count", 1)
                    });
                }
            }
            return rewards;
        }

        private static Operation parseOperation(string id, Dictionary<string, object> data)
        {
            var operation = new Operation();
            operation.Id = id;
            operation.Model = getPossibleString(data, "Model");
            operation.UpgradeDuration = getPossibleInt(data, "UpgradeDuration");
            operation.Levels = new List<Operation.Level>();
            if (data.ContainsKey("Levels"))
            {
                foreach (object levelData in (List<object>)data["Levels"])
                {
                    var l = (Dictionary<string, object>)levelData;
                    operation.Levels.Add(new Operation.Level
                    {
                        Duration = getPossibleInt(l, "Duration"),
                        Reward = getPossibleResources(l, "Reward"),
                        XpBoost = getPossibleFloat(l, "XpBoost"),
                        InfluenceAttackBoost = getPossibleFloat(l, "InfluenceAttackBoost"),
                        InfluenceDefenseBoost = getPossibleFloat(l, "InfluenceDefenseBoost"),
                        RequiredCommandRank = getPossibleInt(l, "RequiredCommandRank"),
                        UpgradeCost = getPossibleResources(l, "UpgradeCost")
                    });
                }
            }
            return operation;
        }

        private static Challenge parseChallenge(string id, Dictionary<string, object> data)
        {
            var challenge = new Challenge();
            challenge.Id = id;
            challenge.Desc = getPossibleString(data, "Desc");
            challenge.GatedMessage = getPossibleString(data, "GatedMessage");
            challenge.Mech = getPossibleString(data, "Mech");
            challenge.Order = getPossibleStringArray(data, "Order");
            challenge.RequiredCommandRank = getPossibleInt(data, "RequiredCommandRank");
            challenge.RigPos = getPossibleVector3(data, "RigPos");
            challenge.RigRot = getPossibleVector3(data, "RigRot");
            challenge.RigScale = data.ContainsKey("RigScale") ? getPossibleVector3(data, "RigScale") : Vector3.one;
            return challenge;
        }

        /// <summary>
        /// Null for an id the map does not have.
        /// </summary>
        public static Sector getSector(int sectorId)
        {
            Sector sector;
            Sectors.TryGetValue(sectorId, out sector);
            return sector;
        }

        /// <summary>
        /// The zone the sector lies in, from the upper bits of its id.
        /// </summary>
        public static Zone getZone(int sectorId)
        {
            Zone zone;
            Zones.TryGetValue(sectorId >> 16, out zone);
            return zone;
        }

        public static string getSectorName(int sectorId)
        {
            Sector sector = getSector(sectorId);
            if (sector == null || sector.Name == null)
            {
                return string.Empty;
            }

            return Localizer.lookup(sector.Name, null);
        }

        /// <summary>
        /// What winning the sector gives: its own rewards, then those of the enemy that holds it.
        /// </summary>
        public static List<Reward> getAllRewards(int sectorId, int targetUserId)
        {
            var rewards = new List<Reward>();
            Sector sector = getSector(sectorId);
            if (sector != null)
            {
                rewards.AddRange(sector.Rewards);
                if (sector.EnemyRewards.ContainsKey(targetUserId))
                {
                    rewards.AddRange(sector.EnemyRewards[targetUserId]);
                }
            }
            return rewards;
        }

        /// <summary>
        /// The cost of an attack from the map at this command rank; ranks past the table pay its
        /// last entry. An empty table makes attacks free.
        /// </summary>
        public static int[] getAttackCost(int commandRank)
        {
            if (m_attackCost.Count == 0)
            {
                return new int[] { 0, 0, 0 };
            }

            int index = Mathf.Clamp(commandRank - 1, 0, m_attackCost.Count - 1);
            return (int[])m_attackCost[index].Clone();
        }

        /// <summary>
        /// The arena's battle point multiplier for the number of zones the player controls.
        /// </summary>
        public static float getMPArenaBattleXPMultiplier(int zones)
        {
            if (m_arenaBattleXPMultiplier.Length == 0)
            {
                return 1f;
            }

            return m_arenaBattleXPMultiplier[Mathf.Clamp(zones, 0, m_arenaBattleXPMultiplier.Length - 1)];
        }

        /// <summary>
        /// The arena's loot scalar per resource for the number of zones the player controls.
        /// </summary>
        public static float[] getMPArenaLootScalar(int zones)
        {
            if (m_arenaLootScalar.Count == 0)
            {
                return new float[] { 1f, 1f, 1f };
            }

            return m_arenaLootScalar[Mathf.Clamp(zones, 0, m_arenaLootScalar.Count - 1)];
        }

        private static Operation getOperation(int sectorId)
        {
            Sector sector = getSector(sectorId);
            if (sector != null && sector.Operation != null && Operations.ContainsKey(sector.Operation))
            {
                return Operations[sector.Operation];
            }

            return null;
        }

        public static int getOperationLevelCount(int sectorId)
        {
            Operation operation = getOperation(sectorId);
            return operation != null ? operation.Levels.Count : 0;
        }

        /// <summary>
        /// Levels count from 1; a level past the last gives the last.
        /// </summary>
        public static Operation.Level getOperationLevel(int sectorId, int level)
        {
            Operation operation = getOperation(sectorId);
            if (operation == null || operation.Levels.Count == 0)
            {
                return null;
            }

            return operation.Levels[Mathf.Clamp(level - 1, 0, operation.Levels.Count - 1)];
        }

        /// <summary>
        /// The level the player's operation on the sector runs at now.
        /// </summary>
        private static Operation.Level getCurrentOperationLevel(int sectorId)
        {
            MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
            int level = metaData != null ? metaData.getSectorLevel(sectorId) : 1;
            return getOperationLevel(sectorId, level);
        }

        public static long getOperationUpgradeDuration(int sectorId)
        {
            Operation operation = getOperation(sectorId);
            return operation != null ? operation.UpgradeDuration : 0;
        }

        public static int[] getOperationReward(int sectorId)
        {
            Operation.Level level = getCurrentOperationLevel(sectorId);
            return level != null ? level.Reward : new int[] { 0, 0, 0 };
        }

        public static float getOperationBattlePoints(int sectorId)
        {
            Operation.Level level = getCurrentOperationLevel(sectorId);
            return level != null ? level.XpBoost : 0f;
        }

        public static float getOperationInfluence(int sectorId, OperationInfluence influence)
        {
            Operation.Level level = getCurrentOperationLevel(sectorId);
            if (level == null)
            {
                return 0f;
            }

            return influence == OperationInfluence.Attack ? level.InfluenceAttackBoost : level.InfluenceDefenseBoost;
        }

        /// <summary>
        /// The id of a sector next to this one on the hex grid that runs an operation, or -1.
        /// </summary>
        public static int getOperationNeighbor(int sectorId)
        {
            Sector sector = getSector(sectorId);
            if (sector == null)
            {
                return -1;
            }

            int x = (int)sector.Position.x;
            int y = (int)sector.Position.y;
            // Odd columns sit half a hex lower, so their side neighbours share the row and the
            // one below; even columns share the row and the one above.
            int side = MetaMapManager.IsOdd(x) ? 1 : -1;

            foreach (Sector other in Sectors.Values)
            {
                if (other.Id == sectorId || other.Operation == null)
                {
                    continue;
                }

                int ox = (int)other.Position.x;
                int oy = (int)other.Position.y;
                int dx = Math.Abs(ox - x);
                // Columns wrap around the planet.
                dx = Math.Min(dx, MetaMapManager.NumHexesWidth - dx);

                bool neighbor = (dx == 0 && Math.Abs(oy - y) == 1)
                    || (dx == 1 && (oy == y || oy == y + side));
                if (neighbor)
                {
                    return other.Id;
                }
            }

            return -1;
        }

        /// <summary>
        /// The challenge the sector offers at the player's command rank: the one with the highest
        /// required rank the player has reached, else the first. Null when the sector offers none.
        /// </summary>
        public static Challenge activeChallenge(int sectorId)
        {
            Player player = Player.loaded() ? Player.getPlayer(UserSerialization.ELocation.Home) : null;
            return getChallenge(sectorId, player != null ? player.CommandRank : 0);
        }

        /// <summary>
        /// The challenge the sector offers at a command rank.
        /// </summary>
        public static Challenge getChallenge(int sectorId, int commandRank)
        {
            Sector sector = getSector(sectorId);
            if (sector == null || sector.Challenges == null)
            {
                return null;
            }

            Challenge active = null;
            foreach (string id in sector.Challenges)
            {
                Challenge challenge;
                if (!Challenges.TryGetValue(id, out challenge))
                {
                    continue;
                }

                if (active == null
                    || (challenge.RequiredCommandRank <= commandRank && challenge.RequiredCommandRank > active.RequiredCommandRank)
                    || (active.RequiredCommandRank > commandRank && challenge.RequiredCommandRank < active.RequiredCommandRank))
                {
                    active = challenge;
                }
            }

            return active;
        }

        /// <summary>
        /// A battle on the sector is a mech challenge when the sector offers one.
        /// </summary>
        public static bool isMechChallenge(int sectorId)
        {
            return sectorId >= 0 && activeChallenge(sectorId) != null;
        }

        /// <summary>
        /// The challenge that unlocks a mech template, or null.
        /// </summary>
        public static Challenge getMechChallenge(string mechTemplateId)
        {
            foreach (Challenge challenge in Challenges.Values)
            {
                if (challenge.Mech == mechTemplateId)
                {
                    return challenge;
                }
            }

            return null;
        }
    }
}
