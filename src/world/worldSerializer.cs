/*
 * Converts the live world to nested dictionaries and rebuilds it from them. save walks the player
 * units, stores each template name once in a string table, and writes every unit as a template
 * index, game id and packed position, then adds walls and mech markers. load first parses the
 * inbox, whose invasion callback fills the static killed-unit, killed-wall and mech-marker lists,
 * and then adds co-op kills. After that it loads walls, rewrites each object's "sm" state from
 * those lists before creating the object, and creates mech markers last. The static lists are
 * rebuilt at the start of each load that has data, so they hold only that load's results.
 */
using System.Collections.Generic;

namespace world
{
    public class WorldSerializer
    {
        /// <summary>
        /// Version 2 packs position and yaw into one "p" string; getPos still reads the separate x,
        /// y, z and r keys of lower versions.
        /// </summary>
        private const int VERSION = 2;
        private const string WORLD_VERSION = "v";
        private const string WORLD_ID = "i";
        private const string WORLD_STRING_TABLE = "t";
        private const string WORLD_OBJECTS = "o";
        private const string WORLD_WALLS = "w";
        private const string WORLD_DESTROYED_WALLS = "dw";
        private const string WORLD_MECH_MARKERS = "mm";
        private const string OBJECT_TEMPLATE = "t";
        private const string OBJECT_ID = "i";
        private const string OBJECT_POSITION = "p";

        /// <summary>
        /// Game ids of structures killed by invasions or a co-op battle, each with the time used
        /// when rewriting its state.
        /// </summary>
        static List<KilledUnit> m_killedUnits;
        /// <summary>
        /// Marker dictionaries taken from invasion messages; merged into the home world's "mm" list
        /// during load.
        /// </summary>
        static List<object> m_mechMarkers;
        /// <summary>
        /// Raw wall-destruction data from invasion messages, each passed to loadDestroyedWalls on a
        /// home load.
        /// </summary>
        static List<object> m_killedWalls;

        public static object save(bool allowEmpty)
        {
            System.Collections.Generic.Dictionary<string, object> stuff = new System.Collections.Generic.Dictionary<string, object>();
            System.Collections.Generic.List<object> objects = new System.Collections.Generic.List<object>();
            int counter = 0;
            // Maps a template name to its index in templates, so each name is stored once; units
            // with templates A, B, A get "t" values 0, 1, 0 and templates becomes [A, B].
            System.Collections.Generic.Dictionary<string, int> templateDictionary = new System.Collections.Generic.Dictionary<string, int>();
            System.Collections.Generic.List<object> templates = new System.Collections.Generic.List<object>();



            //save the members of the world
            foreach (UnityEngine.GameObject obj in Engine.ObjectManager.instance.PlayerUnits)
            {
                if (obj == null)
                {
                    Logger.Bomb("null object in PlayerUnits");
                }
                int instanceId = obj.GetInstanceID();
                // Units already marked destroyed are left out of the save.
                if (!Engine.ObjectManager.instance.destroyed(instanceId))
                {
                    StoredDataModule sdm = obj.GetComponent<StoredDataModule>();
                    if (sdm == null)
                    {
                        Logger.Bomb("null stored data for " + obj.name);
                    }
                    if (!templateDictionary.ContainsKey(sdm.Template))
                    {
                        templateDictionary[sdm.Template] = counter;
                        templates.Add(sdm.Template);
                        counter++;
                    }

                    UnityEngine.Vector3 pos = obj.transform.position;
                    UnityEngine.Vector3 rot = obj.transform.rotation.eulerAngles;
                    // Invariant culture keeps '.' as the decimal point, since ',' separates the
                    // fields; yaw is cast to int, so a rotation of 89.7 is stored as 89.
                    string posStr = pos.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + pos.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + pos.z.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + ((int)rot.y).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    System.Collections.Generic.Dictionary<string, object> objData = new System.Collections.Generic.Dictionary<string, object>() {
						{"t", templateDictionary[sdm.Template]},
						{"i", Engine.ObjectManager.instance.getGameId(instanceId)},
						{"p", posStr}
						};
                    // Components may add their own keys to objData, such as the "sm" state that
                    // load rewrites; no receiver is required.
                    obj.SendMessage("Serialize", objData, UnityEngine.SendMessageOptions.DontRequireReceiver);
                    objects.Add(objData);
                }
            }

            System.Collections.Generic.List<object> mechmarkers = getMechMarkers();

            // An empty unit list yields an empty dictionary with no version, walls or markers;
            // allowEmpty only decides whether that case is logged as an error.
            if (objects.Count > 0)
            {
                stuff["v"] = VERSION;
                stuff["i"] = Engine.ObjectManager.instance.Id;
                stuff["t"] = templates;
                stuff["o"] = objects;
                stuff["w"] = WallManager.Instance.serializeWalls();
                stuff["dw"] = WallManager.Instance.serializeDestroyedWalls();
                // getMechMarkers returns null when there are none, so "mm" is written only when
                // markers exist.
                if (mechmarkers != null && mechmarkers.Count > 0)
                {
                    stuff["mm"] = mechmarkers;
                }
                
            }
            else if (!allowEmpty)
            {
                Logger.Bomb("saving illegal empty world");
            }
            return stuff;
        }
        
        public static void load(object jsonData, UserSerialization.ELocation location, bool loadInbox)
        {
            // The defense score for the side being loaded is reset even when jsonData is null.
            if (location == UserSerialization.ELocation.Home)
            {
                zonewar.ZoneWarManager.LocalPlayerDefenseScore = 0;
            }
            else
            {
                zonewar.ZoneWarManager.TargetPlayerDefenseScore = 0;
            }

            if (jsonData != null)
            {
                // The id mapping and the kill and marker lists are reset only when there is data,
                // so a null load leaves the previous lists in place.
                Engine.ObjectManager.instance.IdMapping.Clear();

                m_killedUnits = new List<KilledUnit>();
                m_mechMarkers = new List<object>();
                m_killedWalls = new List<object>();

                if (jsonData is System.Collections.Generic.Dictionary<string, object>)
                {
                    System.Collections.Generic.Dictionary<string, object> jsonContents = (System.Collections.Generic.Dictionary<string, object>)jsonData;
                    // A missing "v" is treated as the current version, so the position is expected
                    // in the packed "p" form.
                    int version = jsonContents.ContainsKey("v") ? int.Parse(jsonContents["v"].ToString()) : VERSION;
                    if (jsonContents.ContainsKey("i"))
                    {
                        Engine.ObjectManager.instance.Id = int.Parse(jsonContents["i"].ToString());
                    }
                    System.Collections.Generic.List<object> objects = jsonContents.ContainsKey("o") ? (System.Collections.Generic.List<object>)jsonContents["o"] : new System.Collections.Generic.List<object>();
                    // The inbox must be parsed before any objects are created, because
                    // onInboxInvasion fills the kill, wall and marker lists used below.
                    if (loadInbox)
                    {
                        new InboxSerializer(UserSerialization.InboxData, location) { OnInvasion = onInboxInvasion, OnAllianceKick = onInboxAllianceKick }.parse();
                    }

                    // Co-op kills are appended after the inbox kills; getKilledUnit returns the
                    // first match, so an invasion kill of the same id takes precedence.
                    applyCoopData();

                    // Destroyed walls are applied only when the wall layout is present and only at
                    // home; the stored "dw" entry goes first, then each invasion's wall data.
                    if (jsonContents.ContainsKey("w"))
                    {
                        WallManager.Instance.loadWalls(jsonContents["w"]);
                        if (location == UserSerialization.ELocation.Home)
                        {
                            if (jsonContents.ContainsKey("dw"))
                            {
                                WallManager.Instance.loadDestroyedWalls(jsonContents["dw"]);
                            }
                            foreach (object dw in m_killedWalls)
                            {
                                WallManager.Instance.loadDestroyedWalls(dw);
                            }
                        }
                    }

                    if (location == UserSerialization.ELocation.Away)
                    {
                        // Resource structures of an away base are counted before any objects are
                        // created.
                        countResourceStructures(objects, jsonContents);
                    }

                    foreach (object obj in objects)
                    {
                        System.Collections.Generic.Dictionary<string, object> objData = (System.Collections.Generic.Dictionary<string, object>)obj;
                        int idx = int.Parse(objData["t"].ToString());
                        // The object's "t" is an index into the world's string table "t", not a
                        // name.
                        string type = getString(jsonContents["t"], idx);
                        UnityEngine.GameObject go = null;
                        UnityEngine.Vector4 pos = getPos(version, objData);
                        int id = int.Parse(objData["i"].ToString());
                        // Away bases without co-op data get destroyed states undone by
                        // switchStates; every other load, Temp included, marks structures from the
                        // kill lists as destroyed.
                        if (location == UserSerialization.ELocation.Away && UserSerialization.CoopBattleData == null)
                        {
                            switchStates(objData);
                        }
                        else
                        {
                            KilledUnit ku = getKilledUnit(id);
                            if (ku != null) {
                                settings.ObjectTemplate objTemplate = settings.ObjectTemplate.getTemplate(type);
                                replaceState(objData, objTemplate, ku, "destroyed");
                            }
                        }
                        // Only Home uses CreateHomeStructure; Away and Temp both create away
                        // structures, and pos.w supplies the yaw in degrees.
                        if (location == UserSerialization.ELocation.Home)
                        {
                            go = units.UnitFactory.CreateHomeStructure(type, id, new UnityEngine.Vector3(pos.x, pos.y, pos.z), UnityEngine.Quaternion.Euler(0, pos.w, 0));
                        }
                        else
                        {
                            go = units.UnitFactory.CreateAwayStructure(type, id, new UnityEngine.Vector3(pos.x, pos.y, pos.z), UnityEngine.Quaternion.Euler(0, pos.w, 0));
                        }
                        // Deserialize receives objData after any state rewrite, so components see
                        // the adjusted "sm" value.
                        go.SendMessage("Deserialize", objData, UnityEngine.SendMessageOptions.DontRequireReceiver);
                    }

                    // Mechmarkers need to be added last since the local ids of the scoutable mechs are generated relative
                    // to the total number of local ids previously loaded.
                    if (location == UserSerialization.ELocation.Home)
                    {
                        // Invasion markers are merged into jsonContents["mm"] first, so the loop
                        // below creates stored and new markers the same way.
                        addMechMarkers(jsonContents);
                        if (jsonContents.ContainsKey("mm"))
                        {
                            System.Collections.Generic.List<object> mmList = (System.Collections.Generic.List<object>)jsonContents["mm"];
                            foreach (object marker in mmList)
                            {
                                System.Collections.Generic.Dictionary<string, object> dict = (System.Collections.Generic.Dictionary<string, object>)marker;
                                // Markers without a non-null "d" payload are logged and skipped;
                                // "p" is read as x and z with y set to 0.
                                if (dict.ContainsKey("d") && dict["d"] != null)
                                {
                                    UnityEngine.Vector3 pos = deserialize2D(dict["p"], ',');

                                    UnityEngine.GameObject go = units.UnitFactory.CreateMechMarker(dict["d"], (UnityEngine.Vector3)pos);
                                    if (go != null)
                                    {
                                        go.SendMessage("Deserialize", dict, UnityEngine.SendMessageOptions.DontRequireReceiver);
                                    }
                                }
                                else
                                {
                                    Logger.Crash("missing DATA key from mech marker data config");
                                }
                            }
                        }

                        // Because this is being pulled from initialization data, mech markers
                        // need to be saved manually in case they don't connect with the
                        // server in time. Fail to do this and you run the risk of not being
                        // able to clear them out of the world.
                        if (m_mechMarkers.Count > 0)
                        {
                            Engine.ObjectManager.instance.saveMechMarkers();
                        }
                    }
                }
            }
        }

        static void applyCoopData()
        {
            // Expects CoopBattleData shaped as {"data": {"k": [ids]}}; when "data" or "k" is
            // absent nothing is added.
            if (UserSerialization.CoopBattleData != null)
            {
                System.Collections.Generic.Dictionary<string, object> coopData = UserSerialization.CoopBattleData as System.Collections.Generic.Dictionary<string, object>;
                if (coopData.ContainsKey("data"))
                {
                    coopData = coopData["data"] as System.Collections.Generic.Dictionary<string, object>;
                    if (coopData != null && coopData.ContainsKey("k"))
                    {
                        List<object> killed = coopData["k"] as List<object>;
                        // Every co-op kill gets the current server time, unlike invasion kills,
                        // which take the message stamp.
                        long time = utils.TimeUtils.getServerTime();
                        foreach (object o in killed)
                        {
                            KilledUnit unit = new KilledUnit();
                            unit.Id = int.Parse(o.ToString());
                            unit.Time = time;
                            m_killedUnits.Add(unit);
                        }
                    }
                }
            }
        }

        static void countResourceStructures(System.Collections.Generic.List<object> objects, System.Collections.Generic.Dictionary<string, object> jsonContents)
        {
            foreach (object obj in objects)
            {
                System.Collections.Generic.Dictionary<string, object> objData = (System.Collections.Generic.Dictionary<string, object>)obj;
                int idx = int.Parse(objData["t"].ToString());
                string type = getString(jsonContents["t"], idx);
                settings.ObjectTemplate template = settings.ObjectTemplate.getTemplate(type);
                int[] res = template.getResources();
                // A structure whose resource array gives a nonzero numCosts adds one to
                // ResourceStructures at the index nonZeroIndex picks, so each structure counts
                // under a single index.
                if (res != null && utils.CostUtils.numCosts(res) != 0)
                {
                    int i = utils.CostUtils.nonZeroIndex(res);
                    combat.CombatState.instance.ResourceStructures[i]++;
                }

            }
        }

        public static string serialize2D(UnityEngine.Vector3 pos, string delim)
        {
            // Rounds x and z to two decimals and drops y; with ",", (1.234, 7, 5.678) becomes
            // "1.23,5.68".
            string result = System.Math.Round(pos.x, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
            result += delim;
            result += System.Math.Round(pos.z, 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }

        public static UnityEngine.Vector3 deserialize2D(object obj, char delim)
        {
            // Reverse of serialize2D: the first two fields become x and z, y is always 0, and the
            // string must hold at least two fields.
            string[] split = ((string)obj).Split(delim);
            UnityEngine.Vector3 pos;
            pos = new UnityEngine.Vector3();
            pos.x = System.Convert.ToSingle(split[0], System.Globalization.CultureInfo.InvariantCulture);
            pos.y = 0;
            pos.z = System.Convert.ToSingle(split[1], System.Globalization.CultureInfo.InvariantCulture);
            return pos;
        }

        public static bool markerExists(object dataObj, UnityEngine.Vector3 position)
        {
            System.Collections.Generic.Dictionary<string, object> thisData = dataObj as System.Collections.Generic.Dictionary<string, object>;

            // Only markers at the given position are considered; each is then serialized so its
            // "d" payload can be compared.
            foreach (UnityEngine.GameObject marker in Engine.ObjectManager.instance.MechMarkers)
            {
                if (marker.transform.position == position)
                {
                    System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
                    marker.SendMessage("Serialize", data, UnityEngine.SendMessageOptions.DontRequireReceiver);
                    data = data["d"] as System.Collections.Generic.Dictionary<string, object>;

                    object val, val2;
                    // Both "n" and "t" must be present on each side and equal as strings, so 5 and
                    // "5" compare equal.
                    if (thisData.TryGetValue("n", out val) && data.TryGetValue("n", out val2) && val.ToString() == val2.ToString() &&
                        thisData.TryGetValue("t", out val) && data.TryGetValue("t", out val2) && val.ToString() == val2.ToString())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static System.Collections.Generic.List<object> getMechMarkers()
        {
            System.Collections.Generic.List<object> mechmarkers = new System.Collections.Generic.List<object>();

            // Each entry holds the 2D position under "p" plus whatever the marker's Serialize
            // handler adds, including the "d" payload that markerExists reads.
            foreach (UnityEngine.GameObject obj in Engine.ObjectManager.instance.MechMarkers)
            {
                System.Collections.Generic.Dictionary<string, object> markerData = new System.Collections.Generic.Dictionary<string, object>() {
						{ "p", serialize2D(obj.transform.position, ",") }
						};

                obj.SendMessage("Serialize", markerData, UnityEngine.SendMessageOptions.DontRequireReceiver);
                mechmarkers.Add(markerData);
            }

            return (mechmarkers.Count > 0) ? mechmarkers : null;
        }

        public static bool removeMechMarker(object data)
        {
            // Edits the stored home world dictionary in place, so the removal stays in
            // UserSerialization until that slot is replaced.
            object wwb = UserSerialization.GetWorldBlob(UserSerialization.ELocation.Home);
            System.Collections.Generic.Dictionary<string, object> world = (System.Collections.Generic.Dictionary<string, object>)wwb;

            if (world.ContainsKey("mm"))
            {
                System.Collections.Generic.List<object> mechmarkers = (System.Collections.Generic.List<object>)world["mm"];
                foreach (object mechMarker in mechmarkers)
                {
                    // Returns right after the first Remove, because continuing a foreach over a
                    // List that has been modified would throw.
                    if (compareMarkers(data, (mechMarker as System.Collections.Generic.Dictionary<string, object>)["d"]))
                    {
                        ((wwb as System.Collections.Generic.Dictionary<string, object>)["mm"] as System.Collections.Generic.List<object>).Remove(mechMarker);
                        return true;
                    }
                }
            }
            return false;
        }

        static bool compareMarkers(object o1, object o2)
        {
            System.Collections.Generic.Dictionary<string, object> m1 = (System.Collections.Generic.Dictionary<string, object>)o1;
            System.Collections.Generic.Dictionary<string, object> m2 = (System.Collections.Generic.Dictionary<string, object>)o2;

            // Shallow comparison: same key count, every key present and each value equal by
            // Equals, so a boxed int 5 and a boxed long 5 count as different.
            if (m1.Count != m2.Count)
            {
                return false;
            }
            foreach (System.Collections.Generic.KeyValuePair<string, object> km1 in m1)
            {
                if (!m2.ContainsKey(km1.Key))
                {
                    return false;
                }
                if (!km1.Value.Equals(m2[km1.Key]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Wraps each invasion marker as {"p": its position, "d": the marker itself}, the same
        /// shape the stored list uses, and creates the "mm" list when jsonContents has none.
        /// </summary>
        static void addMechMarkers(System.Collections.Generic.Dictionary<string, object> jsonContents)
        {
            if (m_mechMarkers.Count > 0)
            {
                if (!jsonContents.ContainsKey("mm"))
                {
                    jsonContents["mm"] = new System.Collections.Generic.List<object>();
                }
                foreach (object mm in m_mechMarkers)
                {
                    System.Collections.Generic.Dictionary<string, object> data = mm as System.Collections.Generic.Dictionary<string, object>;
                    System.Collections.Generic.Dictionary<string, object> dict = new System.Collections.Generic.Dictionary<string, object>();
                    dict["p"] = data["p"];
                    dict["d"] = data;
                    (jsonContents["mm"] as System.Collections.Generic.List<object>).Add(dict);
                }
            }
        }

        static KilledUnit getKilledUnit(int id)
        {
            // Linear search returning the first kill recorded for the id, or null when the
            // structure was not killed.
            foreach (KilledUnit ku in m_killedUnits)
            {
                if (ku.Id == id)
                {
                    return ku;
                }
            }
            return null;
        }

        static void switchStates(System.Collections.Generic.Dictionary<string, object> objData)
        {
            // Reverses replaceState's layout: "destroyed,1200,500,producing" becomes
            // "producing,1200", restoring the earlier state with its mature time and dropping the
            // kill time; a destroyed state needs four fields.
            if (objData.ContainsKey("sm"))
            {
                string state = objData["sm"].ToString();
                string[] values = state.Split(',');

                if (values[0] == "destroyed")
                {
                    string time = values[3];
                    time += ",";
                    time += values[1];

                    objData["sm"] = time;
                }
            }
        }

        static void replaceState(System.Collections.Generic.Dictionary<string, object> objData, settings.ObjectTemplate template, KilledUnit killedUnit, string newState)
        {
            if (objData.ContainsKey("sm"))
            {
                // Original state
                string state = objData["sm"].ToString();
                string[] values = state.Split(',');

                // Check that we're actually changing the state
                if (values[0] == newState)
                {
                    // A state already equal to newState is logged and left unchanged.
                    Logger.Crash("trying to replace " + values[0] + " state with " + newState + " state");
                    return;
                }

                // The mature time is penalized when the structures were recently killed.
                if (template.containsAnyResource() && settings.StateMachineTemplate.Templates.ContainsKey(template.HomeStateMachine))
                {
                    // Only templates with some resource whose home state machine is registered
                    // reach the penalty step.
                    settings.StateMachineTemplate sm = settings.StateMachineTemplate.Templates[template.HomeStateMachine];
                    string originalState = values[0];

                    // The state may appear as a key or as a value of DestroyedTransitionMap; only
                    // a key is renamed, but both cases get the mature-time penalty.
                    if (destroyedTransitionMapContains(sm, originalState))
                    {
                        if (sm.DestroyedTransitionMap.ContainsKey(originalState))
                        {
                            values[0] = sm.DestroyedTransitionMap[originalState];
                        }
                        // An empty mature time counts as 0 before GetMatureTimePenalty computes
                        // the new value.
                        long matureTime = string.IsNullOrEmpty(values[1]) ? 0 : long.Parse(values[1]);
                        long newMatureTime = template.GetMatureTimePenalty(template, matureTime);
                        values[1] = "" + newMatureTime;
                    }
                }

                // Result layout is newState, mature time, kill time, then the previous or mapped
                // state; "producing,1200" with kill time 500 and no penalty becomes
                // "destroyed,1200,500,producing".
                objData["sm"] = newState + "," + values[1] + "," + killedUnit.Time + "," + values[0];
            }
        }

        static bool destroyedTransitionMapContains(settings.StateMachineTemplate stateMachine, string state)
        {
            foreach (KeyValuePair<string, string> pair in stateMachine.DestroyedTransitionMap)
            {
                if (pair.Key == state || pair.Value == state)
                {
                    return true;
                }
            }
            return false;
        }

        public static void onInboxAllianceKick(object messageData)
        {
            System.Collections.Generic.Dictionary<string, object> thisData = messageData as System.Collections.Generic.Dictionary<string,object>;
            string allianceId = string.Empty;        
            // When the transaction is already marked done, the method returns before making any
            // change, so the same kick message applied twice has no further effect.
            int transactionId = int.Parse(thisData["id"].ToString());
            
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            bool processTransaction = !player.Transactions.isDone(transactionId);
            
            // Without a dictionary payload, allianceId stays empty and both checks below compare
            // against the empty string.
            if (thisData["data"] is System.Collections.Generic.Dictionary<string, object>)
            {
                allianceId = ((System.Collections.Generic.Dictionary<string, object>)thisData["data"])["allianceid"].ToString();
            }
            
            if (!processTransaction)
            {
                return;
            }
            // Each clear happens only when the kicked alliance id matches, so a kick naming
            // another alliance is just marked done.
            if (player.Alliance == allianceId)
            {
                player.Alliance = null;
            }
            if (world.alliance.Alliance.PlayerAlliance != null && world.alliance.Alliance.PlayerAlliance.Info.Id == allianceId)
            {
                world.alliance.Alliance.readPlayerAlliance(null);         
            }

            // Marked done after the alliance state changes, then the alliance buttons are
            // refreshed.
            player.Transactions.done(transactionId);
            UI.PlayerInfoUI.updateAllianceButtons();
        }

        static void onKickedResult(world.alliance.AllianceResult result)
        {
                Player.getPlayer(UserSerialization.ELocation.Home).Alliance = null;
                world.alliance.Alliance.readPlayerAlliance(null);
        }

        static void onInboxInvasion(object data, bool applicable)
        {
            // An invasion that is not applicable changes nothing here and is not marked done.
            if (applicable)
            {
                System.Collections.Generic.Dictionary<string, object> sd = (System.Collections.Generic.Dictionary<string, object>)data;
                System.Collections.Generic.Dictionary<string, object> thisData = (System.Collections.Generic.Dictionary<string, object>)sd["data"];

                if (thisData.ContainsKey("k"))
                {
                    // Kills take the message "stamp" as their time; "k" is a comma-separated id
                    // list such as "12,40", and an empty string adds nothing.
                    long invasionTime = long.Parse(sd["stamp"].ToString());
                    string killList = thisData["k"].ToString();
                    if (killList.Length > 0)
                    {
                        // Build up a list of all structures killed
                        string[] killed = killList.Split(',');
                        foreach (string k in killed)
                        {
                            KilledUnit ku = new KilledUnit();
                            ku.Id = int.Parse(k);
                            ku.Time = invasionTime;
                            m_killedUnits.Add(ku);
                        }
                    }
                }

                // Build up a list of all walls destroyed
                if (thisData.ContainsKey("w"))
                {
                    // The whole "w" value is kept and later handed to loadDestroyedWalls on a home
                    // load.
                    m_killedWalls.Add(thisData["w"]);
                }

                if (thisData.ContainsKey("md"))
                {
                    // Every marker in "md" is tagged with the message's "metadata" as "rp" and,
                    // when present, with "aaf" before joining m_mechMarkers.
                    System.Collections.Generic.List<object> mechMarkers = (System.Collections.Generic.List<object>)thisData["md"];
                    // Add the reward pool from the invader's meta
                    addMechMarkerKey(mechMarkers, "rp", sd["metadata"]);
                    if (thisData.ContainsKey("aaf"))
                    {
                        addMechMarkerKey(mechMarkers, "aaf", thisData["aaf"]);
                    }

                    m_mechMarkers.AddRange(mechMarkers);
                }

                // Done once the world has its kills and walls too: the player's handler ran first.
                Player.getPlayer(UserSerialization.ELocation.Home).Transactions.done(int.Parse(sd["id"].ToString()));
            }
        }

        static void addMechMarkerKey(System.Collections.Generic.List<object> list, string key, object data)
        {
            // Sets or overwrites the key on each marker dictionary; all markers receive the same
            // data object.
            foreach (object o in list)
            {
                (o as System.Collections.Generic.Dictionary<string, object>)[key] = data;
            }
        }

        static string getString(object list, int index)
        {
            // Renames table entries: "Extractor" is read as "extractor01", and every other name
            // passes through unchanged.
            System.Collections.Generic.Dictionary<string, string> TemplateTranslations = new System.Collections.Generic.Dictionary<string, string> {
                { "Extractor", "extractor01" },
            };
            string result = ((System.Collections.Generic.List<object>)list)[index].ToString();
            if (TemplateTranslations.ContainsKey(result))
            {
                result = TemplateTranslations[result];
            }
            return result;
        }

        static UnityEngine.Vector4 getPos(int version, System.Collections.Generic.Dictionary<string, object> v)
        {
            // Version 2 and later parse "p", so "10.5,0,3,90" gives (10.5, 0, 3, 90) with w as the
            // yaw; lower versions read separate "x", "y", "z" and "r" keys.
            if (version >= 2)
            {
                string[] posSplit = v["p"].ToString().Split(',');
                return new UnityEngine.Vector4(System.Convert.ToSingle(posSplit[0], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(posSplit[1], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(posSplit[2], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(posSplit[3], System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                return new UnityEngine.Vector4(System.Convert.ToSingle(v["x"], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(v["y"], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(v["z"], System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(v["r"], System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Id is the game id matched against an object's "i"; Time is the kill time written into
        /// its "sm" string.
        /// </summary>
        class KilledUnit
        {
            public int Id;
            public long Time;
        }
    }
}
