using System.Collections.Generic;
using Engine;
using settings;
using world;
using metaMap.zone;

namespace metaMap
{
    /// <summary>
    /// A player's side of the meta map, one per location: the state of each sector (its
    /// SectorAI state key and that state's data, timers included, as Statemachine.serialize writes
    /// them: "c", "awcd,1700000000,3600"), the operation level of each sector, the zones
    /// unlocked, the enemy players on the map, the black market stock and what was bought from it,
    /// the challenges won and the scouts reported. The server keeps the same data; the home
    /// player's copy is saved with the player under UserSerialization.META as save() gives it:
    /// {"s": {sector: state}, "l": {sector: level}, "z": [zone], "p": {player: {"n": name}},
    ///  "bm": {sector: [template]}, "pu": {sector: [template]}, "ch": [challenge], "sc": scouts}.
    /// A sector missing from "s" is in the state the config starts it in (MetaMap.Sector.State).
    /// </summary>
    public class MetaData
    {
        public class BlackMarketItem
        {
            public string TemplateId;
            public int SectorId;
        }

        private const string SECTORS = "s";
        private const string LEVELS = "l";
        private const string ZONES = "z";
        private const string PLAYERS = "p";
        private const string BLACK_MARKET = "bm";
        private const string PURCHASED = "pu";
        private const string CHALLENGES = "ch";
        private const string SCOUTS = "sc";

        /// <summary>
        /// The states of a sector the player holds: the home, claimed sectors with their threats,
        /// revenge attacks and black market visits, and running operations, with the transitions
        /// that lead into them.
        /// </summary>
        private static readonly HashSet<string> OWNED_STATES = new HashSet<string>
        {
            SectorAI.STATE_HOME, SectorAI.STATE_CLAIMED, SectorAI.STATE_THREAT, SectorAI.STATE_REVENGE_ATTACK,
            SectorAI.STATE_REVENGE_COOLDOWN, SectorAI.STATE_REWARDS, SectorAI.STATE_PENDING_REWARDS,
            SectorAI.STATE_OPERATION, SectorAI.STATE_OPERATION_BATTLE_POINTS, SectorAI.STATE_OPERATION_INFLUENCE,
            SectorAI.STATE_PENDING_OPERATION, SectorAI.STATE_OPERATION_COLLECT, SectorAI.STATE_OPERATION_UPGRADE,
            SectorAI.STATE_OPERATION_PENDING_UPGRADE, SectorAI.STATE_OPERATION_COOLDOWN,
            SectorAI.STATE_BLACK_MARKET_CLAIMED_PENDING_TARGET, SectorAI.STATE_BLACK_MARKET_CLAIMED_TARGET,
            SectorAI.STATE_BLACK_MARKET_CLAIMED_PENDING_CLOSE, SectorAI.STATE_BLACK_MARKET_CLAIMED_TO_CLOSED,
            SectorAI.STATE_PENDING_CLAIM_TO_CLAIMED, SectorAI.STATE_ENTRY_TO_CLAIMED, SectorAI.STATE_CHALLENGE_TO_CLAIMED,
            SectorAI.STATE_CHALLENGE_TO_CLAIMING, SectorAI.STATE_THREAT_TO_CLAIMED, SectorAI.STATE_THREAT_TO_THREAT,
            SectorAI.STATE_CLAIMED_TO_THREAT, SectorAI.STATE_CLAIMED_TO_REVENGE_ATTACK,
            SectorAI.STATE_REVENGE_ATTACK_TO_CLAIMED, SectorAI.STATE_PENDING_REWARDS_TO_REWARDS,
        };

        /// <summary>
        /// The states of a sector the player has not opened yet.
        /// </summary>
        private static readonly HashSet<string> CLOSED_STATES = new HashSet<string>
        {
            SectorAI.STATE_NONE, SectorAI.STATE_NPC, SectorAI.STATE_ARENA_LOCKED, SectorAI.STATE_BLACK_MARKET_LOCKED,
            SectorAI.STATE_CHALLENGE_LOCKED, SectorAI.STATE_BOSS_LOCKED, SectorAI.STATE_REWARDS_UNKNOWN,
            SectorAI.STATE_REWARDS_LOCKED, SectorAI.STATE_PREVIEW, SectorAI.STATE_ZONE_WAR,
        };

        /// <summary>
        /// The states an arena or a black market sector starts in: such sectors are never won, so
        /// they do not count against holding their zone.
        /// </summary>
        private static readonly HashSet<string> HUB_STATES = new HashSet<string>
        {
            SectorAI.STATE_ARENA_HUB, SectorAI.STATE_ARENA_LOCKED, SectorAI.STATE_ARENA_PENDING_UNLOCK,
            SectorAI.STATE_ARENA_SCAN, SectorAI.STATE_ARENA, SectorAI.STATE_BLACK_MARKET_LOCKED,
            SectorAI.STATE_BLACK_MARKET_PENDING, SectorAI.STATE_BLACK_MARKET,
        };

        private static MetaData[] m_metaData = new MetaData[(int)UserSerialization.ELocation.Max];

        /// <summary>
        /// The zone the map opens on when it is next entered, or -1 for wherever it was.
        /// </summary>
        public int StartingZone = -1;

        private Dictionary<int, string> m_sectors;
        private Dictionary<int, int> m_levels;
        private List<int> m_zones;
        private Dictionary<int, MetaMapPlayer> m_players;
        private Dictionary<int, List<string>> m_blackMarket;
        private Dictionary<int, List<string>> m_purchased;
        private List<string> m_challenges;
        private int m_scouts;

        /// <summary>
        /// An empty map, kept by a player whose blob has none.
        /// </summary>
        public MetaData()
        {
            parse(null);
        }

        /// <summary>
        /// The map of the player loaded at the location, from the blob the server sent; it becomes
        /// the one getMetaData gives for that location.
        /// </summary>
        public MetaData(Player player, object blob, UserSerialization.ELocation location)
        {
            parse(blob);
            m_metaData[(int)location] = this;
        }

        public static MetaData getMetaData()
        {
            return getMetaData(UserSerialization.ELocation.Home);
        }

        /// <summary>
        /// The map of the player loaded at the location: an away player's own (he always keeps
        /// one, if only an empty one), else the one last loaded there.
        /// </summary>
        public static MetaData getMetaData(UserSerialization.ELocation location)
        {
            AwayPlayer away = Player.loaded() ? Player.getPlayer(location) as AwayPlayer : null;
            if (away != null && away.Meta != null)
            {
                return away.Meta;
            }

            return m_metaData[(int)location];
        }

        public static void load(object blob, UserSerialization.ELocation location)
        {
            new MetaData(null, blob, location);
        }

        public static bool loaded(UserSerialization.ELocation location)
        {
            return getMetaData(location) != null;
        }

        /// <summary>
        /// The home player's map in the form it is loaded from, or null before it is loaded.
        /// </summary>
        public static object save()
        {
            MetaData metaData = m_metaData[(int)UserSerialization.ELocation.Home];
            return metaData != null ? metaData.serialize() : null;
        }

        private void parse(object blob)
        {
            Dictionary<string, object> data = blob as Dictionary<string, object> ?? new Dictionary<string, object>();

            m_sectors = new Dictionary<int, string>();
            if (data.ContainsKey(SECTORS))
            {
                foreach (var kvp in (Dictionary<string, object>)data[SECTORS])
                {
                    m_sectors[int.Parse(kvp.Key)] = kvp.Value.ToString();
                }
            }

            m_levels = new Dictionary<int, int>();
            if (data.ContainsKey(LEVELS))
            {
                foreach (var kvp in (Dictionary<string, object>)data[LEVELS])
                {
                    m_levels[int.Parse(kvp.Key)] = int.Parse(kvp.Value.ToString());
                }
            }

            m_zones = new List<int>();
            if (data.ContainsKey(ZONES))
            {
                foreach (object zone in (List<object>)data[ZONES])
                {
                    m_zones.Add(int.Parse(zone.ToString()));
                }
            }
            else if (MetaMap.Sectors != null)
            {
                // A new player starts with the zone of the home sector open.
                foreach (MetaMap.Sector sector in MetaMap.Sectors.Values)
                {
                    if (stateKey(sector.State) == SectorAI.STATE_HOME && !m_zones.Contains(sector.Id >> 16))
                    {
                        m_zones.Add(sector.Id >> 16);
                    }
                }
            }

            m_players = new Dictionary<int, MetaMapPlayer>();
            if (data.ContainsKey(PLAYERS))
            {
                foreach (var kvp in (Dictionary<string, object>)data[PLAYERS])
                {
                    int id = int.Parse(kvp.Key);
                    m_players[id] = new MetaMapPlayer(id, (Dictionary<string, object>)kvp.Value);
                }
            }

            m_blackMarket = parseItems(data, BLACK_MARKET);
            m_purchased = parseItems(data, PURCHASED);

            m_challenges = new List<string>();
            if (data.ContainsKey(CHALLENGES))
            {
                foreach (object challenge in (List<object>)data[CHALLENGES])
                {
                    m_challenges.Add(challenge.ToString());
                }
            }

            m_scouts = data.ContainsKey(SCOUTS) ? int.Parse(data[SCOUTS].ToString()) : 0;
        }

        private static Dictionary<int, List<string>> parseItems(Dictionary<string, object> data, string key)
        {
            var items = new Dictionary<int, List<string>>();
            if (data.ContainsKey(key))
            {
                foreach (var kvp in (Dictionary<string, object>)data[key])
                {
                    var list = new List<string>();
                    foreach (object item in (List<object>)kvp.Value)
                    {
                        list.Add(item.ToString());
                    }
                    items[int.Parse(kvp.Key)] = list;
                }
            }
            return items;
        }

        private static Dictionary<string, object> saveItems(Dictionary<int, List<string>> items)
        {
            var data = new Dictionary<string, object>();
            foreach (var kvp in items)
            {
                data[kvp.Key.ToString()] = new List<object>(kvp.Value);
            }
            return data;
        }

        private Dictionary<string, object> serialize()
        {
            var sectors = new Dictionary<string, object>();
            foreach (var kvp in m_sectors)
            {
                sectors[kvp.Key.ToString()] = kvp.Value;
            }

            var levels = new Dictionary<string, object>();
            foreach (var kvp in m_levels)
            {
                levels[kvp.Key.ToString()] = kvp.Value;
            }

            var zones = new List<object>();
            foreach (int zone in m_zones)
            {
                zones.Add(zone);
            }

            var players = new Dictionary<string, object>();
            foreach (var kvp in m_players)
            {
                players[kvp.Key.ToString()] = kvp.Value.save();
            }

            return new Dictionary<string, object>
            {
                { SECTORS, sectors },
                { LEVELS, levels },
                { ZONES, zones },
                { PLAYERS, players },
                { BLACK_MARKET, saveItems(m_blackMarket) },
                { PURCHASED, saveItems(m_purchased) },
                { CHALLENGES, new List<object>(m_challenges) },
                { SCOUTS, m_scouts },
            };
        }

        /// <summary>
        /// The state key of a stored state: "awcd" for "awcd,1700000000,3600".
        /// </summary>
        private static string stateKey(string state)
        {
            if (state == null)
            {
                return null;
            }

            int comma = state.IndexOf(',');
            return comma < 0 ? state : state.Substring(0, comma);
        }

        //*************************************************************************************
        // Sectors

        /// <summary>
        /// The sector's state as Statemachine.serialize writes it ("key,field,field..."): the
        /// stored one, else the one the config starts the sector in; null for a sector the map does
        /// not have.
        /// </summary>
        public string getSectorState(int sectorId)
        {
            string state;
            if (m_sectors.TryGetValue(sectorId, out state))
            {
                return state;
            }

            MetaMap.Sector sector = MetaMap.Sectors != null ? MetaMap.getSector(sectorId) : null;
            return sector != null ? sector.State : null;
        }

        /// <summary>
        /// Stores the sector's new state (after the server was told), so it is saved and the map
        /// is rebuilt in it.
        /// </summary>
        public void setSectorState(int sectorId, string state)
        {
            m_sectors[sectorId] = state;
        }

        /// <summary>
        /// An arena's cooldown has run out at currentTime: the sector moves on to the pending state
        /// that asks the server for a new opponent, stamped with that time.
        /// </summary>
        public void pendingArenaCooldownComplete(int sectorId, string state, long currentTime)
        {
            setSectorState(sectorId, state + "," + currentTime);
        }

        public bool ownsSector(int sectorId)
        {
            return OWNED_STATES.Contains(stateKey(getSectorState(sectorId)));
        }

        /// <summary>
        /// The sectors the player holds, the home included.
        /// </summary>
        public int totalSectorsOwned()
        {
            int count = 0;
            foreach (int sectorId in MetaMap.Sectors.Keys)
            {
                if (ownsSector(sectorId))
                {
                    count++;
                }
            }
            return count;
        }

        public int numOwnedSectors()
        {
            return totalSectorsOwned();
        }

        /// <summary>
        /// The sectors of open zones that the player has opened: scanned, fought over or held.
        /// </summary>
        public int numUnlockedSectors()
        {
            int count = 0;
            foreach (int sectorId in MetaMap.Sectors.Keys)
            {
                if (m_zones.Contains(sectorId >> 16) && !CLOSED_STATES.Contains(stateKey(getSectorState(sectorId))))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Locked while its zone is closed, Claimed when the player holds it, else Active.
        /// </summary>
        public ESubZoneType getSectorZoneType(int sectorId)
        {
            if (!m_zones.Contains(sectorId >> 16))
            {
                return ESubZoneType.Locked;
            }

            return ownsSector(sectorId) ? ESubZoneType.Claimed : ESubZoneType.Active;
        }

        //*************************************************************************************
        // Zones

        public bool zoneUnlocked(int zoneId)
        {
            return m_zones.Contains(zoneId);
        }

        public void unlockZone(int zoneId)
        {
            if (!m_zones.Contains(zoneId))
            {
                m_zones.Add(zoneId);
            }
        }

        /// <summary>
        /// The player controls the zone of this sector when he holds every sector of it that can
        /// be held (all but its arenas and black markets).
        /// </summary>
        public bool ownsZone(int sectorId)
        {
            int zoneId = sectorId >> 16;
            bool any = false;
            foreach (MetaMap.Sector sector in MetaMap.Sectors.Values)
            {
                if ((sector.Id >> 16) == zoneId && !HUB_STATES.Contains(stateKey(sector.State)))
                {
                    if (!ownsSector(sector.Id))
                    {
                        return false;
                    }
                    any = true;
                }
            }
            return any;
        }

        public int totalZonesControlled()
        {
            int count = 0;
            foreach (int zoneId in MetaMap.Zones.Keys)
            {
                if (ownsZone(zoneId << 16))
                {
                    count++;
                }
            }
            return count;
        }

        //*************************************************************************************
        // Operations

        /// <summary>
        /// The level of the player's operation on the sector; every operation starts at 1.
        /// </summary>
        public int getSectorLevel(int sectorId)
        {
            int level;
            return m_levels.TryGetValue(sectorId, out level) ? level : 1;
        }

        public void setSectorLevel(int sectorId, int level)
        {
            m_levels[sectorId] = level;
        }

        /// <summary>
        /// The product of the battle point boosts of the operations that run in battle point mode.
        /// </summary>
        public float getBattlePointsMultiplier()
        {
            float multiplier = 1f;
            foreach (var kvp in m_sectors)
            {
                if (stateKey(kvp.Value) == SectorAI.STATE_OPERATION_BATTLE_POINTS)
                {
                    MetaMap.Operation.Level level = MetaMap.getOperationLevel(kvp.Key, getSectorLevel(kvp.Key));
                    if (level != null && level.XpBoost != 0f)
                    {
                        multiplier *= level.XpBoost;
                    }
                }
            }
            return multiplier;
        }

        /// <summary>
        /// The product of the attack or defence boosts of the operations that run in influence mode.
        /// </summary>
        public float getInfluenceMultiplier(MetaMap.OperationInfluence influence)
        {
            float multiplier = 1f;
            foreach (var kvp in m_sectors)
            {
                if (stateKey(kvp.Value) == SectorAI.STATE_OPERATION_INFLUENCE)
                {
                    MetaMap.Operation.Level level = MetaMap.getOperationLevel(kvp.Key, getSectorLevel(kvp.Key));
                    if (level != null)
                    {
                        float boost = influence == MetaMap.OperationInfluence.Attack ? level.InfluenceAttackBoost : level.InfluenceDefenseBoost;
                        if (boost != 0f)
                        {
                            multiplier *= boost;
                        }
                    }
                }
            }
            return multiplier;
        }

        //*************************************************************************************
        // Players

        /// <summary>
        /// The enemy player with this id, or null when the map knows none.
        /// </summary>
        public MetaMapPlayer getPlayer(int playerId)
        {
            MetaMapPlayer player;
            m_players.TryGetValue(playerId, out player);
            return player;
        }

        /// <summary>
        /// Adds or replaces an enemy player as the server reports it ({"n": name}).
        /// </summary>
        public void setPlayer(int playerId, Dictionary<string, object> data)
        {
            m_players[playerId] = new MetaMapPlayer(playerId, data);
        }

        //*************************************************************************************
        // Black market

        /// <summary>
        /// The template ids on sale at the sector's black market; empty when it has none.
        /// </summary>
        public List<object> getBlackMarketItems(int sectorId)
        {
            List<string> items;
            if (m_blackMarket.TryGetValue(sectorId, out items))
            {
                return new List<object>(items);
            }
            return new List<object>();
        }

        /// <summary>
        /// Replaces the stock of the sector's black market with the list the server sent.
        /// </summary>
        public void setBlackMarketItems(int sectorId, object items)
        {
            var list = new List<string>();
            foreach (object item in (List<object>)items)
            {
                list.Add(item.ToString());
            }
            m_blackMarket[sectorId] = list;
            m_purchased.Remove(sectorId);
        }

        /// <summary>
        /// Every black market item still for sale, with the sector it is sold at.
        /// </summary>
        public List<BlackMarketItem> getAllBlackMarketItems()
        {
            var all = new List<BlackMarketItem>();
            foreach (var kvp in m_blackMarket)
            {
                foreach (string templateId in kvp.Value)
                {
                    if (!purchased(kvp.Key.ToString(), templateId))
                    {
                        all.Add(new BlackMarketItem { TemplateId = templateId, SectorId = kvp.Key });
                    }
                }
            }
            return all;
        }

        public bool purchased(string sectorId, string templateId)
        {
            List<string> items;
            return m_purchased.TryGetValue(int.Parse(sectorId), out items) && items.Contains(templateId);
        }

        /// <summary>
        /// Records an item bought at the sector's black market, here and on the server, so it
        /// shows as sold out.
        /// </summary>
        public void purchase(int sectorId, string templateId)
        {
            List<string> items;
            if (!m_purchased.TryGetValue(sectorId, out items))
            {
                items = new List<string>();
                m_purchased[sectorId] = items;
            }
            items.Add(templateId);

            rpc.Meta.purchase(sectorId, templateId);
        }

        //*************************************************************************************
        // Challenges

        public bool completedChallenge(string challengeId)
        {
            return m_challenges.Contains(challengeId);
        }

        public void completeChallenge(string challengeId)
        {
            if (!m_challenges.Contains(challengeId))
            {
                m_challenges.Add(challengeId);
            }
        }

        /// <summary>
        /// The challenge open on the map that the player would lose by rising to this command rank,
        /// because its sector then offers another one; null when none.
        /// </summary>
        public MetaMap.Challenge commandRankInvalidatesActiveChallenge(int targetCommandRank)
        {
            foreach (int sectorId in MetaMap.Sectors.Keys)
            {
                string key = stateKey(getSectorState(sectorId));
                if (key != SectorAI.STATE_CHALLENGE_UNLOCKED && key != SectorAI.STATE_CHALLENGE_ENTRY && key != SectorAI.STATE_CHALLENGE_COOLDOWN)
                {
                    continue;
                }

                MetaMap.Challenge active = MetaMap.activeChallenge(sectorId);
                if (active != null && !completedChallenge(active.Id) && MetaMap.getChallenge(sectorId, targetCommandRank) != active)
                {
                    return active;
                }
            }

            return null;
        }

        //*************************************************************************************
        // Notifications

        /// <summary>
        /// A scout of the player's base was reported.
        /// </summary>
        public void incScouts()
        {
            m_scouts++;
        }

        /// <summary>
        /// 1 when the map has news for the player (scouts reported, or a sector of his under
        /// threat or revenge attack), else 0.
        /// </summary>
        public int getNotifs()
        {
            if (m_scouts > 0)
            {
                return 1;
            }

            foreach (string state in m_sectors.Values)
            {
                string key = stateKey(state);
                if (key == SectorAI.STATE_THREAT || key == SectorAI.STATE_REVENGE_ATTACK)
                {
                    return 1;
                }
            }

            return 0;
        }

        //*************************************************************************************
        // Tutorial

        /// <summary>
        /// Has the server put the map back to a tutorial stage; its reply is the map at that stage.
        /// </summary>
        public void reset(int stage)
        {
            net.ResponsePromise promise = rpc.Meta.reset(stage);
            promise.onSuccess = (object response) =>
            {
                if (response is Dictionary<string, object>)
                {
                    parse(response);
                }
                else
                {
                    Logger.Crash("meta reset " + stage + " gave no meta data");
                }
            };
        }
    }
}
