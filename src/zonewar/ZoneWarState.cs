/*
 * Client-side model of a zone war between two alliances, built from the server's state dictionary
 * and driving the current phase of the war. Phase objects are kept in a table keyed by strings
 * such as "schedule", "placement" and "endround", and m_currentState names the active one; most
 * public queries and hex clicks are forwarded to it, and update(time) lets it request a switch.
 * Server snapshots arrive through updateNow or a dispatcher signal, and updateFromData merges
 * alliances, members, positions, per-member stats, counters, attacks, hex ownership, logs, phase
 * and score in a fixed order, firing dispatcher events when something changed. The grid of
 * ZoneWarHexState objects holds member placement, while hex ownership is kept separately as
 * position lists per alliance, with every server position passed through ZoneWarMap.getPosition
 * into the local point of view.
 */
using UnityEngine;
using System.Collections.Generic;
using net;
using rpc;
using settings;
using world;
using world.alliance;
using System;
using Player = world.Player;
using Alliance = world.alliance.Alliance;

namespace zonewar
{
    public class ZoneWarState
    {
        #region Inner classes and delegates
        public delegate void OnEvent();
        #endregion

        #region Members
        /// <summary>
        /// Square grid of per-hex member state, MapSize by MapSize, indexed [x, y] and filled in
        /// the constructor so no entry is null until dispose.
        /// </summary>
        private ZoneWarHexState[,] m_hexStates = null;

        /// <summary>
        /// Set asynchronously by onEnemyAllianceRead and null until that read succeeds, so
        /// getMemberInfo returns null for non-player alliances until then.
        /// </summary>
        public Alliance EnemyAlliance = null;
        /// <summary>
        /// Alliance ids in server order; in multiplayer the first two entries are the sides that
        /// getAllianceFromIndex and getEnemyAlliance work with.
        /// </summary>
        private List<string> m_alliances = null;

        /// <summary>
        /// Member ids per alliance id, used by getAllianceFromMember to map a member back to its
        /// alliance.
        /// </summary>
        private Dictionary<string, List<int>> m_members = null;
        /// <summary>
        /// Owned hex positions per alliance id, stored in the local point of view by
        /// updateHexOwnership.
        /// </summary>
        private Dictionary<string, List<Vector2>> m_hexOwnership = null;

        public string CurrentAlliance = null;
        public int CurrentMember;
        public int LocalMember;
        public int Round;

        /// <summary>
        /// Phase objects keyed by the state string the server sends in "cs"; m_currentState must be
        /// one of these keys or the forwarding methods fail on lookup.
        /// </summary>
        private Dictionary<string, MetaState> m_metaStates = null;
        private Dictionary<string, int> m_score = null;

        /// <summary>
        /// Server "m_score" values per member id, read through getScoreAgainst.
        /// </summary>
        private Dictionary<int, int> m_scoreAgainst = null;

        /// <summary>
        /// Per alliance, a counter value for each hex position in the local point of view.
        /// </summary>
        private Dictionary<string, Dictionary<Vector2, int>> m_counters = null;
        /// <summary>
        /// Per member id, the ids the server lists as attacking that member.
        /// </summary>
        private Dictionary<int, List<int>> m_attacksAgainst = null;
        private Dictionary<int, int> m_memberTurns = null;
        private Dictionary<int, int> m_memberDefenseScores = null;

        /// <summary>
        /// Reused scratch list of member ids seen in the last positions payload, so updatePositions
        /// does not allocate on each call.
        /// </summary>
        private List<int> m_tempList = null;
        private List<ZoneWarLog> m_logs = null;

        private string m_currentState = null;
        /// <summary>
        /// Callbacks waiting on the fetch in flight; a non-empty list means a request has already
        /// been sent.
        /// </summary>
        private List<OnEvent> m_onCompletes = null;
        /// <summary>
        /// Separator for "x,y" position strings.
        /// </summary>
        private char[] m_sep = null;
        #endregion

        #region Public methods
        /// <summary>
        /// Builds the empty grid and phase table and subscribes to server signals, so dispose is
        /// needed to unsubscribe. No phase is active until init runs, and update and the query
        /// methods index m_metaStates with m_currentState.
        /// </summary>
        public ZoneWarState()
        {
            m_sep = new char[] { ',' };
            int mapSize = ZoneWarSettings.MapSize;
            m_hexStates = new ZoneWarHexState[mapSize, mapSize];
            for (int y = 0; y < mapSize; ++y)
            {
                for (int x = 0; x < mapSize; ++x)
                {
                    m_hexStates[x, y] = new ZoneWarHexState();
                }
            }
            
            // EndRound receives this instance; the other phases are built without it.
            m_metaStates = new Dictionary<string, MetaState>() {
                {"schedule", new Schedule()},
                {"lobby", new Lobby()},
                {"inactive", new Inactive()},
                {"active", new Active()},
                {"endround", new EndRound(this)},
                {"placement", new Placement()},
            };

            m_alliances = new List<string>();
            m_members = new Dictionary<string, List<int>>();
            m_hexOwnership = new Dictionary<string, List<Vector2>>();
            m_memberTurns = new Dictionary<int, int>();
            m_memberDefenseScores = new Dictionary<int, int>();
            m_score = new Dictionary<string, int>();
            m_scoreAgainst = new Dictionary<int, int>();
            m_counters = new Dictionary<string, Dictionary<Vector2, int>>();
            m_attacksAgainst = new Dictionary<int, List<int>>(); 
            m_tempList = new List<int>();
            m_onCompletes = new List<OnEvent>();
            m_logs = new List<ZoneWarLog>();
            ZoneWarDispatcher.Instance.OnSignalReceived += onSignalReceived;

            // In single player the local member gets a fixed id and CurrentMember and
            // CurrentAlliance stay unset; otherwise the local user id and the home player's
            // alliance are used.
            if (ZoneWarManager.SinglePlayer)
            {
                LocalMember = 100;
            }
            else
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                LocalMember = CYTATEC.instance.getUserId();
                CurrentMember = LocalMember;
                CurrentAlliance = player.Alliance;
            }
        }

        /// <summary>
        /// A null payload starts the schedule phase; otherwise the dictionary is merged by
        /// updateFromData, whose updateState chooses the phase from the payload.
        /// </summary>
        public void init(object data)
        {
            if (data == null)
            {
                // We did not get any data so assume we are in schedule state.
                m_currentState = "schedule";
                m_metaStates[m_currentState].init(null);
            }
            else
            {
                // A payload that is not a string-keyed dictionary reaches updateFromData as null.
                updateFromData(data as Dictionary<string, object>);
            }
        }

        /// <summary>
        /// Disposes the active phase, unsubscribes from the dispatcher and drops the references;
        /// calls that read the cleared collections fail afterwards.
        /// </summary>
        public void dispose()
        {
            if (m_currentState != null)
                m_metaStates[m_currentState].dispose();
            ZoneWarDispatcher.Instance.OnSignalReceived -= onSignalReceived;
            EnemyAlliance = null;
            m_hexStates = null;
            m_alliances = null;
            m_members = null;
            m_metaStates = null;
            m_hexOwnership = null;
            m_score = null;
            m_memberTurns = null;
            m_memberDefenseScores = null;
            m_tempList = null;
            m_sep = null;
            m_onCompletes = null;
            m_currentState = null;
        }

        /// <summary>
        /// In single player, index 0 is the home player's alliance and any other index returns a
        /// fixed alliance id. In multiplayer the index reads m_alliances, and an index past the end
        /// gives null.
        /// </summary>
        private string getAllianceFromIndex(int index)
        {
            if (ZoneWarManager.SinglePlayer)
            {
                if (index == 0)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    return player.Alliance;
                }
                return "567596a8fedc6f056ab7acd9";
            }
            else if(index < m_alliances.Count)
            {
                return m_alliances[index];
            }
            return null;
        }

        /// <summary>
        /// Returns whichever of the first two alliances is not the given one, and index 0 for any
        /// other input, including an unknown id. Example: with list [A, B], A gives B, B gives A
        /// and C gives A.
        /// </summary>
        public string getEnemyAlliance(string alliance)
        {
            if (getAllianceFromIndex(0) == alliance)
                return getAllianceFromIndex(1);
            return getAllianceFromIndex(0);
        }

        /// <summary>
        /// Linear scan over every alliance's member list; returns null for an id that no alliance
        /// lists.
        /// </summary>
        public string getAllianceFromMember(int id)
        {
            foreach (KeyValuePair<string, List<int>> kvp in m_members)
            {
                if (kvp.Value.Contains(id))
                    return kvp.Key;
            }
            return null;
        }

        private int allianceIndex(string alliance)
        {
            for (int i = 0; i < 2; ++i)
            {
                if (getAllianceFromIndex(i) == alliance)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The active phase returns the name of the phase to run next, and returning its own name
        /// keeps it. On a switch the old phase is disposed before the new one is initialised with
        /// no data; only then are the view and listeners refreshed. Requires init to have set a
        /// phase first.
        /// </summary>
        public void update(float time)
        {
            string nextState = m_metaStates[m_currentState].update(time);
            if (nextState != m_currentState)
            {
                m_metaStates[m_currentState].dispose();
                
                m_currentState = nextState;
                m_metaStates[m_currentState].init(null);
                updateView();
                ZoneWarDispatcher.stateUpdated();
            }
        }

        /// <summary>
        /// Queues the callback and sends a fetch only for the first waiter, so overlapping calls
        /// share one request. onFetchSuccess runs every queued callback and then clears the list;
        /// null callbacks are allowed and skipped.
        /// </summary>
        public void updateNow(OnEvent onComplete)
        {
            m_onCompletes.Add(onComplete);
            if (m_onCompletes.Count == 1)
            {
                // The fetch always uses the player's own alliance id, whichever alliance is
                // current.
                ResponsePromise promise = ZoneWar.fetch(Alliance.PlayerAlliance.Info.Id);
                promise.onSuccess = onFetchSuccess;
            }
        }

        public void updateView()
        {
            View.SetFromState(m_metaStates[m_currentState]);
        }

        public string getRemainingTime()
        {
            return m_metaStates[m_currentState].getRemainingTime();
        }

        public string getHint()
        {
            return m_metaStates[m_currentState].getHint();
        }

        public View getView(ZoneWarScreenController controller)
        {
            return m_metaStates[m_currentState].getView(controller);
        }

        /// <summary>
        /// The active phase decides how to present the round number held in Round.
        /// </summary>
        public int getRound()
        {
            return m_metaStates[m_currentState].getRound(Round);
        }

        /// <summary>
        /// Passes this instance so the phase can read member data when deciding.
        /// </summary>
        public bool isMemberActive(int id)
        {
            return m_metaStates[m_currentState].isMemberActive(id, this);
        }

        public void hexClicked(int x, int y)
        {
            m_metaStates[m_currentState].hexClicked(x, y);
        }

        /// <summary>
        /// Asks the active phase for the hex, while HexStates reads the stored grid entry directly.
        /// </summary>
        public ZoneWarHexState getCurrentHexState(int x, int y)
        {
            return m_metaStates[m_currentState].getCurrentHexState(x, y);
        }

        public ZoneWarHexState HexStates(int x, int y)
        {
            return m_hexStates[x, y];
        }

        public List<ZoneWarLog> Logs { get { return m_logs; } }

        /// <summary>
        /// Returns true only for the local member. The local member is moved in the grid at once,
        /// taken off every hex before being added at (x, y); other ids are left for the next server
        /// update to place. In both cases ZoneWar.addMember is called with the local player's
        /// defense score.
        /// </summary>
        public bool addMember(int x, int y, string alliance, int id)
        {
            bool local = (id == LocalMember);
            if (local)
            {
                // For local, we remove ourselves from earlier position. For
                // remote, the server will do that for us, but we don't have
                // the needed ID for local until the server has returned.
                removeMember(id, null);
                m_hexStates[x, y].addMember(alliance, id);
            }
            
            // Regardless of any response we have sent our position to the server.
            ZoneWar.addMember(x, y, alliance, id, ZoneWarManager.LocalPlayerDefenseScore);
            return local;
        }

        /// <summary>
        /// Same pattern as addMember: only the local member is cleared from the grid right away,
        /// and the removal is always passed to ZoneWar.removeMemberPlacement.
        /// </summary>
        public bool removeMemberPlacement(string alliance, int id)
        {
            bool local = (id == LocalMember);
            if (local)
            {
                // For local, we remove ourselves from earlier position. For
                // remote, the server will do that for us, but we don't have
                // the needed ID for local until the server has returned.
                removeMember(id, null);
            }

            // Regardless of any response we have sent our position to the server.
            ZoneWar.removeMemberPlacement(alliance, id);
            return local;
        }

        /// <summary>
        /// Searches each alliance's owned list for the position and returns null for an unowned
        /// hex; x and y are in the local point of view.
        /// </summary>
        public string hexOwner(int x, int y)
        {
            Vector2 pos = new Vector2(x, y);
            foreach (KeyValuePair<string, List<Vector2>> kvp in m_hexOwnership)
            {
                if (kvp.Value.Contains(pos))
                    return kvp.Key;
            }
            return null;
        }

        /// <summary>
        /// True when any neighbour from ZoneWarMap.getNeighbours is owned by the other alliance,
        /// judged by ownership lists rather than by members standing there.
        /// </summary>
        public bool hasEnemyNeighbour(int x, int y, string alliance)
        {
            List<Vector2> neighs = ZoneWarMap.getNeighbours(x, y);
            string enemy = getEnemyAlliance(alliance);
            foreach (Vector2 pos in neighs)
            {
                if (hexOwner((int)pos.x, (int)pos.y) == enemy)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike hasEnemyNeighbour, this uses the alliance each neighbour hex's own state reports,
        /// and a neighbour only counts when its attack share toward (x, y) is below 1. Example: an
        /// enemy neighbour at 0.5 returns true, one at 1.0 is skipped.
        /// </summary>
        public bool hasEnemyMemberInNeighbour(int x, int y, string alliance)
        {
            List<Vector2> neighs = ZoneWarMap.getNeighbours(x, y);
            string enemy = getEnemyAlliance(alliance);
            foreach (Vector2 pos in neighs)
            {
                ZoneWarHexState hexState = m_hexStates[(int)pos.x, (int)pos.y];
                if(hexState.getOwningAlliance() == enemy)
                {
                    float attacked = hexState.getPercentAttacked(x, y);
                    // Has enemy has 100% protection then players cannot enter from other spot.
                    if(attacked < 1.0f)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills result, cleared first, with neighbours owned by the enemy of the hex's own owner
        /// that hold no members, and returns whether any were found. If (x, y) is unowned,
        /// getEnemyAlliance resolves the enemy as alliance index 0.
        /// </summary>
        public bool getUnoccupiedEnemyNeighbours(int x, int y, List<Vector2> result)
        {
            List<Vector2> neighs = ZoneWarMap.getNeighbours(x, y);
            string alliance = hexOwner(x, y);
            string enemy = getEnemyAlliance(alliance);
            result.Clear();
            foreach (Vector2 pos in neighs)
            {
                if (hexOwner((int)pos.x, (int)pos.y) == enemy)
                {
                    ZoneWarHexState hexState = m_hexStates[(int)pos.x, (int)pos.y];
                    if (!hexState.anyMembers())
                        result.Add(pos);
                }
            }
            return result.Count > 0;
        }

        /// <summary>
        /// Like the other stat getters below, an id the server has not sent reads as 0 instead of
        /// throwing.
        /// </summary>
        public int getTurns(int id)
        {
            if (m_memberTurns.ContainsKey(id))
                return m_memberTurns[id];
            return 0;
        }

        public int getDefensiveScore(int id)
        {
            if (m_memberDefenseScores.ContainsKey(id))
                return m_memberDefenseScores[id];
            return 0;
        }

        public int getScore(string alliance)
        {
            if (m_score.ContainsKey(alliance))
                return m_score[alliance];
            return 0;
        }

        public int getScoreAgainst(int id)
        {
            if (m_scoreAgainst.ContainsKey(id))
                return m_scoreAgainst[id];
            return 0;
        }

        /// <summary>
        /// A missing alliance or position gives 0; pos must be in the local point of view, as
        /// stored by updateCounters.
        /// </summary>
        public int getCounter(string alliance, Vector2 pos)
        {
            if (m_counters.ContainsKey(alliance))
            {
                if (m_counters[alliance].ContainsKey(pos))
                    return m_counters[alliance][pos];
            }

            return 0;
        }

        /// <summary>
        /// Returns the stored list itself, or null when no attackers are recorded for the member.
        /// </summary>
        public List<int> getAttackers(int id)
        {
            if (m_attacksAgainst.ContainsKey(id))
                return m_attacksAgainst[id];
            return null;
        }


        private int sortAutoPositions(Vector3 v1, Vector3 v2)
        {
           return (int)v2.z - (int)v1.z;
        }

        
        /// <summary>
        /// Single player uses the id as the name, and the local user's name comes from CYTATEC.
        /// Other members are looked up by alliance, and the id string is the fallback while their
        /// info is unavailable, such as before the enemy alliance has loaded.
        /// </summary>
        public string getMemberName(string alliance, int id)
        {
            if (ZoneWarManager.SinglePlayer)
            {
                return id.ToString();
            }
            if (id == CYTATEC.instance.getUserId())
            {
                return CYTATEC.instance.getUserName();
            }
            else
            {
                MemberInfo info = getMemberInfo(alliance, id);
                if (info != null)
                    return info.Name;
            }
            return id.ToString();
        }

        /// <summary>
        /// Returns 0 in single player or when no member info is available.
        /// </summary>
        public int getMemberCommandRank(string alliance, int id)
        {
            if (!ZoneWarManager.SinglePlayer)
            {
                if (id == CYTATEC.instance.getUserId())
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    return player.CommandRank;
                }
                else
                {
                    MemberInfo info = getMemberInfo(alliance, id);
                    if (info != null)
                        return info.CommandRank;
                }
            }
            return 0;
        }

        /// <summary>
        /// Full grid scan; getMemberPosition does the same search but returns the coordinates.
        /// </summary>
        public bool hasMemberPosition(int id)
        {
            int mapSize = ZoneWarSettings.MapSize;
            for (int y = 0; y < mapSize; ++y)
            {
                for (int x = 0; x < mapSize; ++x)
                {
                    if (m_hexStates[x, y].hasMember(id))
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Removes the id from every hex except ignore, so a caller can keep the member in the hex
        /// it has just been added to.
        /// </summary>
        private void removeMember(int id, ZoneWarHexState ignore = null)
        {
            foreach (ZoneWarHexState hexState in m_hexStates)
            {
                if (hexState == ignore)
                    continue;
                hexState.removeMember(id);
            }
        }

        /// <summary>
        /// Only two sources are used: the player's own alliance and EnemyAlliance. Any other
        /// alliance id goes to EnemyAlliance, and null is returned while that is not loaded.
        /// </summary>
        public MemberInfo getMemberInfo(string alliance, int id)
        {
            if (alliance == Alliance.PlayerAlliance.Info.Id)
            {
                return Alliance.PlayerAlliance.getMemberInfo(id);
            }
            else if (EnemyAlliance != null)
            {
                return EnemyAlliance.getMemberInfo(id);
            }
            return null;
        }

        /// <summary>
        /// Makes m_alliances match the server list. New ids are appended in server order, and stale
        /// ones are removed along with their member and ownership entries. Each new id other than
        /// the player's alliance starts an asynchronous Alliance.read unless it is already the
        /// loaded enemy. Returns true when the list changed.
        /// </summary>
        private bool updateAlliances(List<object> alliancesObj)
        {
            List<string> alliances = new List<string>(alliancesObj.Count);
            foreach (object obj in alliancesObj)
            {
                alliances.Add(obj.ToString());
            }
            bool changed = false;

            // Add new allies
            foreach (object alliance in alliances)
            {
                string id = alliance.ToString();
                if (!m_alliances.Contains(id))
                {
                    m_alliances.Add(id);
                    changed = true;
                    // Read the alliance data
                    if (id != Alliance.PlayerAlliance.Info.Id)
                    {
                        if (EnemyAlliance == null || EnemyAlliance.Info.Id != id)
                            Alliance.read(id, onEnemyAllianceRead);
                    }
                }
            }

            // Remove members that does not exist anymore
            for (int i = 0; i < m_alliances.Count; ++i)
            {
                if (!alliances.Contains(m_alliances[i]))
                {
                    m_members.Remove(m_alliances[i]);
                    m_hexOwnership.Remove(m_alliances[i]);
                    m_alliances.RemoveAt(i);
                    // Step back so the element shifted into index i is not skipped.
                    i--;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Clears result first, so a reused list holds only the new values.
        /// </summary>
        private void convertToIntList(List<int> result, List<object> list)
        {
            result.Clear();
            foreach(object obj in list)
            {
                result.Add(Convert.ToInt32(obj));
            }
        }

        /// <summary>
        /// Parses an "x,y" string into integer coordinates from the first two comma-separated
        /// parts. Example: "3,5" gives (3, 5).
        /// </summary>
        private Vector2 getVector2(string obj)
        {
            string objStr = obj.ToString();
            string[] xy = objStr.Split(m_sep);
            return new Vector2(int.Parse(xy[0]), int.Parse(xy[1]));
        }

        private void convertToVector2List(List<Vector2> result, List<object> list)
        {
            result.Clear();
            foreach (object obj in list)
            {
                result.Add(getVector2(obj.ToString()));
            }
        }

        /// <summary>
        /// Adds alliances and member ids the server sends that are not yet stored, and removes
        /// stored ids the server no longer lists, taking them off the grid as well. A null payload
        /// changes nothing. Returns true on any change.
        /// </summary>
        private bool updateMembers(Dictionary<string, object> membersObj)
        {
            bool changed = false;
            if (membersObj != null)
            {
                // Reused for each alliance; convertToIntList clears it every time.
                List<int> members = new List<int>();
                // Update members, add missing
                foreach (KeyValuePair<string, object> kvp in membersObj)
                {
                    // Check if new alliance added.
                    if (!m_members.ContainsKey(kvp.Key))
                    {
                        m_members[kvp.Key] = new List<int>();
                        changed = true;
                    }
                    convertToIntList(members, kvp.Value as List<object>);
                    foreach (int member in members)
                    {
                        if (!m_members[kvp.Key].Contains(member))
                        {
                            m_members[kvp.Key].Add(member);
                            changed = true;
                        }
                        // Remove missing
                        for (int i = 0; i < m_members[kvp.Key].Count; ++i)
                        {
                            int id = m_members[kvp.Key][i];
                            if (!members.Contains(id))
                            {
                                removeMember(id);
                                m_members[kvp.Key].RemoveAt(i);
                                i--;
                                changed = true;
                            }
                        }
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// A null payload empties every hex. Otherwise each entry maps a member id string to an
        /// "x,y" position, converted to the local point of view with the member's alliance, and the
        /// member is moved there. Afterwards every hex drops members missing from the payload.
        /// Returns true when anything moved or was removed.
        /// </summary>
        private bool updatePositions(Dictionary<string, object> positions)
        {
            bool changed = false;
            if (positions == null)
            {
                foreach (ZoneWarHexState hexState in m_hexStates)
                {
                    if (hexState.removeAllMembers())
                        changed = true;
                }
            }
            else
            {

                m_tempList.Clear();
                foreach (KeyValuePair<string, object> kvp in positions)
                {
                    // Recorded before placement so the cleanup below keeps this member even when
                    // its placement is skipped.
                    int id = int.Parse(kvp.Key);
                    m_tempList.Add(id);
                    string alliance = getAllianceFromMember(id);
                    // Needs m_members already merged, because the member's alliance decides how
                    // the position is converted.
                    Vector2 pos = ZoneWarMap.getPosition(getVector2(kvp.Value.ToString()), alliance);

                    bool skip = false;
                    // Keeps the local member's placement from addMember while the server still
                    // reports a different spot; a local member on no hex, with x of -1, takes the
                    // server position.
                    if (id == LocalMember)
                    {
                        // This local member was removed, so we want to keep that.
                        Vector2 localPos = getMemberPosition(id);
                        if (localPos.x >= 0 && pos != localPos)
                        {
                            skip = true;
                        }
                    }
                    if (!skip)
                    {
                        int x = (int)pos.x;
                        int y = (int)pos.y;
                        // addMember reports whether the hex gained the member; only then is the
                        // member taken off all other hexes.
                        if(m_hexStates[x, y].addMember(alliance, id))
                        {
                            removeMember(id, m_hexStates[x, y]);
                            changed = true;
                        }
                    }
                }

                // Remove members with invalid ID
                foreach (ZoneWarHexState hexState in m_hexStates)
                {
                    if (hexState.removeNotExisting(m_tempList))
                        changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// A null payload, or one with fewer member ids than are stored, clears every entry.
        /// Otherwise a new member id gets its full list, and a known id only gains attacker ids it
        /// lacks; kept lists lose nothing. Example: stored {5: [1]} and server {5: [1, 2]} adds 2.
        /// </summary>
        private bool updateMemberAttacks(Dictionary<string, object> server)
        {
            bool changed = false;
            if (server == null || m_attacksAgainst.Count > server.Count)
            {
                m_attacksAgainst.Clear();
                changed = true;
            }
            else
            {
                // Update new
                foreach (KeyValuePair<string, object> kvp in server)
                {
                    List<object> listObj = kvp.Value as List<object>;
                    int id = int.Parse(kvp.Key);
                    if (!m_attacksAgainst.ContainsKey(id))
                    {
                        List<int> listInt = new List<int>();
                        convertToIntList(listInt, listObj);
                        m_attacksAgainst[id] = listInt;
                        changed = true;
                    }
                    else
                    {
                        foreach (object obj in listObj)
                        {
                            int value = Convert.ToInt32(obj);
                            if (!m_attacksAgainst[id].Contains(value))
                            {
                                m_attacksAgainst[id].Add(value);
                                changed = true;
                            }
                        }
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Null or empty clears all counters. Otherwise each alliance maps "x,y" keys to counter
        /// values; keys are converted to the local point of view with that alliance, and positions
        /// or alliances missing from the payload keep their old values.
        /// </summary>
        private bool updateCounters(Dictionary<string, object> server)
        {
            bool changed = false;
            if (server == null || server.Count == 0)
            {
                m_counters.Clear();
                changed = true;
            }
            else
            {
                // Update new
                foreach (KeyValuePair<string, object> kvp in server)
                {
                    string alliance = kvp.Key;
                    Dictionary<string, object> positions = kvp.Value as Dictionary<string, object>;
                    foreach (KeyValuePair<string, object> pc in positions)
                    {
                        Vector2 pos = ZoneWarMap.getPosition(getVector2(pc.Key), alliance);
                        int counter = int.Parse(pc.Value.ToString());
                        if (!m_counters.ContainsKey(alliance))
                        {
                            m_counters[alliance] = new Dictionary<Vector2, int>();
                            changed = true;
                        }
                        if (!m_counters[alliance].ContainsKey(pos))
                        {
                            m_counters[alliance][pos] = 0;
                            changed = true;
                        }

                        if (m_counters[alliance][pos] != counter)
                        {
                            m_counters[alliance][pos] = counter;
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Shared by turns, defense scores and per-member scores. A null payload clears the target;
        /// otherwise each id's integer is written when new or different, and ids absent from the
        /// payload are kept.
        /// </summary>
        private bool updateMemberStats(Dictionary<int, int> local, Dictionary<string, object> server)
        {
            bool changed = false;
            if (server == null)
            {
                local.Clear();
                changed = true;
            }
            else
            {
                foreach (KeyValuePair<string, object> pair in server)
                {
                    int id = int.Parse(pair.Key);
                    int turns = int.Parse(pair.Value.ToString());
                    if (!local.ContainsKey(id) || local[id] != turns)
                    {
                        local[id] = turns;
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// For each alliance in the payload, converts its "x,y" strings to local positions and
        /// makes the stored list match them. Alliances absent from the payload are left alone here;
        /// updateAlliances removes their entries.
        /// </summary>
        private bool updateHexOwnership(Dictionary<string, object> data)
        {
            bool changed = false;
            List<Vector2> hexes = new List<Vector2>();
            foreach (KeyValuePair<string, object> kvp in data)
            {
                // Check if new alliance added.
                string owner = kvp.Key;
                if (!m_hexOwnership.ContainsKey(owner))
                {
                    m_hexOwnership[owner] = new List<Vector2>();
                    changed = true;
                }
                convertToVector2List(hexes, kvp.Value as List<object>);
                // Transform to our POV
                for (int i = 0; i < hexes.Count; ++i)
                {
                    hexes[i] = ZoneWarMap.getPosition(hexes[i], owner);
                }

                foreach (Vector2 h in hexes)
                {
                    if (!m_hexOwnership[owner].Contains(h))
                    {
                        m_hexOwnership[owner].Add(h);
                        changed = true;
                    }
                }
                // Remove missing
                for (int i = 0; i < m_hexOwnership[owner].Count; ++i)
                {
                    if (!hexes.Contains(m_hexOwnership[owner][i]))
                    {
                        m_hexOwnership[owner].RemoveAt(i);
                        i--;
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Reads the phase name from "cs". Only when it differs from the current one is the old
        /// phase disposed, the new one initialised with the "sd" payload and Round read from "r".
        /// When the phase is unchanged, it returns false and neither Round nor the phase data are
        /// refreshed.
        /// </summary>
        private bool updateState(Dictionary<string, object> data)
        {
            string nextState = SettingsReader.getPossibleString(data, "cs");
            if (nextState != m_currentState)
            {
                if (m_currentState != null)
                    m_metaStates[m_currentState].dispose();
                m_currentState = nextState;
                m_metaStates[m_currentState].init(data["sd"] as Dictionary<string, object>);
                Round = SettingsReader.getPossibleInt(data, "r");

                // Edge case, player log in after end of round but close to midnight. So the state is still Placement
                // but we actually should be in a new round or inactive.
                if (nextState == "placement")
                {
                    // Relies on m_logs already being merged, which updateFromData does before
                    // calling this.
                    if (shouldEnterNewRound())
                    {
                        m_currentState = "endround";
                        m_metaStates[m_currentState].init(null);
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null payload changes nothing, unlike the member stats, which are cleared on null.
        /// </summary>
        private bool updateScore(Dictionary<string, object> data)
        {
            bool changed = false;
            if (data == null)
                return false;
            foreach (KeyValuePair<string, object> pair in data)
            {
                int value = Convert.ToInt32(pair.Value);
                if (!m_score.ContainsKey(pair.Key) || m_score[pair.Key] != value)
                {
                    m_score[pair.Key] = value;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// An empty list clears all logs; otherwise only entries that ZoneWarLog.exists does not
        /// find are added, so logs are never dropped while the list is non-empty.
        /// </summary>
        private bool updateLogs(List<object> data)
        {
            bool changed = false;
            if (data.Count == 0)
            {
                m_logs.Clear();
                changed = true;
            }
            else
            {
                foreach (object obj in data)
                {
                    string log = (string)obj;
                    if (!ZoneWarLog.exists(log, m_logs))
                    {
                        m_logs.Add(ZoneWarLog.Create(log));
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Merges one server snapshot in a fixed order. Alliances come first so stale alliances are
        /// removed before members and positions are read, members precede positions so
        /// getAllianceFromMember finds each id, and logs are merged before the phase so
        /// shouldEnterNewRound sees them. The logs notification is sent once, with the phase change
        /// if there is one and otherwise at the end.
        /// </summary>
        private bool updateFromData(Dictionary<string, object> data)
        {
            bool changed = false;

            if (updateAlliances(data["a_list"] as List<object>))
                changed = true;

            if (updateMembers(data["m_list"] as Dictionary<string, object>))
                changed = true;

            if (updatePositions(data["m_positions"] as Dictionary<string, object>))
                changed = true;

            if (updateMemberStats(m_memberTurns, data["m_turns"] as Dictionary<string, object>))
                changed = true;

            if (updateMemberStats(m_memberDefenseScores, data["m_defense"] as Dictionary<string, object>))
                changed = true;

            if (updateMemberStats(m_scoreAgainst, data["m_score"] as Dictionary<string, object>))
                changed = true;

            if (updateCounters(data["m_counter"] as Dictionary<string, object>))
                changed = true;

            if (updateMemberAttacks(data["m_attacks"] as Dictionary<string, object>))
                changed = true;

            if (updateHexOwnership(data["h_owners"] as Dictionary<string, object>))
                changed = true;

            // Delay log update, because we want to send all logs once after state update.
            bool logsUpdated = updateLogs(data["logs"] as List<object>);

            if (updateState(data["state"] as Dictionary<string, object>))
            {
                updateView();
                ZoneWarDispatcher.logsUpdated();
                logsUpdated = false;
                changed = true;
            }

            // The score event fires on its own, whatever the other merge steps reported.
            if (updateScore(data["a_score"] as Dictionary<string, object>))
            {
                ZoneWarDispatcher.scoreUpdated();
                changed = true;
            }

            if(logsUpdated)
                ZoneWarDispatcher.logsUpdated();
            return changed;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Every dispatcher signal triggers a refetch with no callback.
        /// </summary>
        private void onSignalReceived()
        {
            updateNow(null);
        }

        /// <summary>
        /// Replies are ignored once no phase is set, as after dispose, but the waiting list is
        /// still cleared if it exists. Queued callbacks run whenever a phase is set, even when the
        /// reply reports no result.
        /// </summary>
        private void onFetchSuccess(object dataObj)
        {
            if (m_currentState != null)
            {
                if (dataObj is Dictionary<string, object>)
                {
                    Dictionary<string, object> data = dataObj as Dictionary<string, object>;
                    bool result = SettingsReader.getPossibleBool(data, "result");
                    if (result)
                    {
                        // A null state makes ZoneWarManager take a fresh ZoneWarState with no
                        // data, and init(null) puts such a state in the schedule phase.
                        if (data["state"] == null)
                        {
                            // Server say there is no state, so this must mean there is no active Zone War anymore.
                            // Stop update and restore lobby instead.
                            ZoneWarManager.Instance.setState(new ZoneWarState(), null);
                            ZoneWarDispatcher.stateUpdated();
                        }
                        else if (updateFromData(data["state"] as Dictionary<string, object>))
                        {
                            ZoneWarDispatcher.stateUpdated();
                        }
                    }
                }
                

                foreach(OnEvent onComplete in m_onCompletes)
                {
                    if (onComplete != null)
                        onComplete();
                }
            }
            if(m_onCompletes != null)
                m_onCompletes.Clear();
        }

        /// <summary>
        /// Only a successful read of a different alliance replaces EnemyAlliance and notifies
        /// listeners; failed reads leave it as it was.
        /// </summary>
        private void onEnemyAllianceRead(AllianceResult result)
        {
            if (result.isOK())
            {
                if (EnemyAlliance == null || EnemyAlliance.Info.Id != result.Alliance.Info.Id)
                {
                    EnemyAlliance = result.Alliance;
                    ZoneWarDispatcher.stateUpdated();
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns (-1, -1) when the member is on no hex, which updatePositions tests with x &gt;=
        /// 0.
        /// </summary>
        public Vector2 getMemberPosition(int id)
        {
            for (int y = 0; y < ZoneWarSettings.MapSize; ++y)
            {
                for (int x = 0; x < ZoneWarSettings.MapSize; ++x)
                {
                    if (m_hexStates[x, y].hasMember(id))
                        return new Vector2(x, y);
                }
            }

            return new Vector2(-1, -1);
        }

        /// <summary>
        /// True when any HexAddedLog in m_logs is not yet marked done for the home player;
        /// updateState then replaces a placement phase with endround.
        /// </summary>
        private bool shouldEnterNewRound()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            foreach (ZoneWarLog log in m_logs)
            {
                if(log is HexAddedLog && !player.ZoneWar.isDone(log.Id))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
