/*
 * Holds the serialized user data for the home, away and temp locations, each as a dictionary with
 * player, world and meta entries, plus inbox transactions and co-op battle data in static fields.
 * Server responses come in through load, which unwraps the "data" envelope and passes it to
 * setUser. Local state is written back by save or savePlayerForCache. The getters read these
 * shared slots, so whatever is stored here is visible to every caller until reset or ClearBlob
 * replaces it.
 */
namespace world
{
    public class UserSerialization
    {
        /// <summary>
        /// Keys of each location dictionary; save writes all three and the Get*Blob methods read
        /// them back.
        /// </summary>
        public const string PLAYER = "player";
        public const string WORLD = "world";
        public const string META = "meta";

        public const string TRANSACTION_INVASION = "inv";
        public const string TRANSACTION_ATTACK = "atk";
        public const string TRANSACTION_ATTACK_SELF = "atks";
        public const string TRANSACTION_MESSAGE = "message";
        public const string TRANSACTION_ASSIST_REQUEST = "assist_request";
        public const string TRANSACTION_ASSIST_REPLY = "assist_reply";
        public const string TRANSACTION_REVENGE_REQUEST = "revenge_request";
        public const string TRANSACTION_REVENGE_REPLY = "revenge_reply";
        public const string TRANSACTION_JOIN_REQUEST = "join_request";
        public const string TRANSACTION_JOIN_REPLY = "join_reply";
        public const string TRANSACTION_REPLAY = "replay";
        public const string TRANSACTION_CHALLENGE = "chl";
        public const string TRANSACTION_CLIENT_MESSAGE = "cmes"; //client only message.
        public const string TRANSACTION_ALLIANCE_INVITE = "alinv";
        public const string TRANSACTION_ALLIANCE_MESSAGE = "almsg";
        public const string TRANSACTION_ALLIANCE_APPLY = "alapply";
        public const string TRANSACTION_ALLIANCE_KICK = "alkick";

        /// <summary>
        /// addToInboxData uses this both as the "type" value whose entries it skips and as the key
        /// holding each entry's numeric id.
        /// </summary>
        public const string TRANSACTION_ID = "id"; //Integer ID for message, unique per user.
        public const string TRANSACTION_SCOUT = "scout";

        /// <summary>
        /// One slot per ELocation value below Max, indexed by the enum's integer value; a slot
        /// stays null until setUser or save fills it.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, object>[] m_blobs = new System.Collections.Generic.Dictionary<string, object>[(int)ELocation.Max];

        /// <summary>
        /// InboxData becomes a List&lt;object&gt; of transaction dictionaries on the first
        /// addToInboxData call; CoopBattleData is read by WorldSerializer during a world load.
        /// </summary>
        public static object InboxData = null;
        public static object CoopBattleData = null;

        public static void reset()
        {
            //Clears out the player data blobs, but not the cached data
            m_blobs = new System.Collections.Generic.Dictionary<string, object>[(int)ELocation.Max];
            // CoopBattleData is not cleared here, so it still applies to the next world load.
            InboxData = null;
        }

        public static object GetBlob(ELocation location)
        {
            // Returns the stored location dictionary itself, or null for an empty slot.
            int lockey = (int)location;
            return m_blobs[lockey];
        }

        public static object GetWorldBlob(ELocation location)
        {
            int lockey = (int)location;
            // Null when the slot is empty or lacks the key, so callers can test before casting.
            if (m_blobs[lockey] != null && m_blobs[lockey].ContainsKey(WORLD))
            {
                return m_blobs[lockey][WORLD];
            }
            return null;
        }

        public static object GetPlayerBlob(ELocation location)
        {
            int lockey = (int)location;
            if (m_blobs[lockey] != null && m_blobs[lockey].ContainsKey(PLAYER))
            {
                return m_blobs[lockey][PLAYER];
            }
            return null;
        }

        public static object GetMetaBlob(ELocation location)
        {
            int lockey = (int)location;
            if (m_blobs[lockey] != null && m_blobs[lockey].ContainsKey(META))
            {
                return m_blobs[lockey][META];
            }
            return null;
        }

        public static void ClearBlob(ELocation location) {
            int lockey = (int)location;
            // Empties only this location's slot; InboxData and the other slots are untouched.
            m_blobs[lockey] = null;
        }

        public static void save()
        {
            // Rebuilds the home slot from live game state; the world part is saved with allowEmpty
            // false, so a save with no player units reaches the empty-world error in
            // WorldSerializer.save.
            System.Collections.Generic.Dictionary<string, object> pw = new System.Collections.Generic.Dictionary<string, object>(){
				{PLAYER,Player.savePlayer(true)},
				{WORLD,WorldSerializer.save(false)},
				{META,metaMap.MetaData.save()}
		};
            m_blobs[(int)ELocation.Home] = pw;
        }

        public static object savePlayerForReplay()
        {
            // This call does not capture loaded info. The client has all other
            // information needed for the combat replay.
            object playerBlob = Player.savePlayer(true);
            System.Collections.Generic.Dictionary<string, object> playerData = playerBlob as System.Collections.Generic.Dictionary<string, object>;

            // Each weapon dictionary is shallowly copied into a new list that replaces "pw", so
            // edits to those entries in the returned blob leave the weapon dictionaries from
            // savePlayer unchanged.
            if (playerData.ContainsKey("pw"))
            {
                System.Collections.Generic.List<object> weaponsDataList = playerData["pw"] as System.Collections.Generic.List<object>;
                System.Collections.Generic.List<object> wdl = new System.Collections.Generic.List<object>(weaponsDataList.Count);
                foreach (object o in weaponsDataList)
                {
                    System.Collections.Generic.Dictionary<string, object> weaponData = new System.Collections.Generic.Dictionary<string, object>(o as System.Collections.Generic.Dictionary<string, object>);
                    wdl.Add(weaponData);
                }
                (playerData)["pw"] = wdl;
            }
            return playerBlob;
        }

        public static void savePlayerForCache()
        {
            // With no home slot there is nothing to patch, so a full save builds all three parts;
            // otherwise only the player entry is refreshed and the cached world and meta stay as
            // they were.
            if (m_blobs[(int)ELocation.Home] == null)
            {
                Logger.Crash("UserSerialization.savePlayerForCache() -- no world/player exist yet!");
                save();
            }
            else
            {
                m_blobs[(int)ELocation.Home][PLAYER] = Player.savePlayer(true);
            }


        }
        public static void load(object userData, ELocation location)
        {
            // Expects an envelope such as {"type": 3, "data": {...}}; without a "data" key the
            // call changes nothing.
            System.Collections.Generic.Dictionary<string, object> objData = (System.Collections.Generic.Dictionary<string, object>)userData;
            if (objData.ContainsKey("data"))
            {
                // The player type is not part of the stored player data, so it is set here for AI bases so the game knows how to count it for battle score.
                if (objData.ContainsKey("type"))
                {
                    // Parsed through ToString so the type is read the same whether it is boxed as
                    // int, long or string.
                    int pType = int.Parse(objData["type"].ToString());
                    // A dictionary payload must already hold a player dictionary to receive the
                    // type; any other payload is replaced by one holding only that type.
                    if (objData["data"] is System.Collections.Generic.Dictionary<string, object>)
                    {
                        ((((objData)["data"]) as System.Collections.Generic.Dictionary<string, object>)[PLAYER] as System.Collections.Generic.Dictionary<string, object>)["type"] = pType;
                    }
                    else
                    {
                        // There is no player data to add the user type into, so a new one is created.
                        objData["data"] = new System.Collections.Generic.Dictionary<string, object>(){
						{PLAYER,new System.Collections.Generic.Dictionary<string, object>()
							{
								{"type",pType}
							}
						}
					};
                    }

                }
                setUser(objData["data"], location);
            }
        }

        public static void setUser(object userData, ELocation location)
        {
            System.Collections.Generic.Dictionary<string, object> objData = (System.Collections.Generic.Dictionary<string, object>)userData;
            // Stores the dictionary reference, so later edits to it, such as
            // WorldSerializer.removeMechMarker taking a marker out of the world entry, show up in
            // this slot.
            m_blobs[(int)location] = objData;
        }

        public static int numObjects(ELocation location)
        {
            System.Collections.Generic.Dictionary<string, object> w1 = GetWorldBlob(location) as System.Collections.Generic.Dictionary<string, object>;
            // Counts the saved objects under the world key "o", the list WorldSerializer.save
            // writes.
            System.Collections.Generic.List<object> objects = (System.Collections.Generic.List<object>)w1["o"];
            return objects.Count;
        }

        static void onReloadWorld(Engine.PopupLayer.EResult result, object data)
        {
            world.LoadSceneInstance.LoadScene(world.LoadSceneInstance.ESceneType.ReloadWorld);
        }

        public static bool addToInboxData(object inboxData)
        {
            // Returns true only when at least one entry was appended.
            bool newInboxItems = false;
            if (InboxData == null)
            {
                InboxData = new System.Collections.Generic.List<object>();
            }
            if (inboxData is System.Collections.Generic.List<object>)
            {
                System.Collections.Generic.List<object> itemList = inboxData as System.Collections.Generic.List<object>;
                foreach (object o in itemList)
                {
                    if (o is System.Collections.Generic.Dictionary<string, object>)
                    {
                        string typeString = settings.SettingsReader.getPossibleString(o as System.Collections.Generic.Dictionary<string, object>, "type");
                        // Entries whose type equals TRANSACTION_ID are skipped; every other
                        // dictionary is kept unless an entry with the same id is already stored.
                        if (typeString != TRANSACTION_ID)
                        {
                            int id = settings.SettingsReader.getPossibleInt(o as System.Collections.Generic.Dictionary<string, object>, TRANSACTION_ID);
                            // Checked against InboxData after each append, so two entries with one
                            // id in the same incoming list collapse to the first.
                            if (!transactionExists(id))
                            {
                                (InboxData as System.Collections.Generic.List<object>).Add(o);
                                newInboxItems = true;
                            }
                        }
                    }
                }
            }
            return newInboxItems;
        }

        static bool transactionExists(int id)
        {
            // Linear scan; only dictionary entries take part in the match.
            System.Collections.Generic.List<object> list = InboxData as System.Collections.Generic.List<object>;
            foreach (object o in list)
            {
                if (o is System.Collections.Generic.Dictionary<string, object>)
                {
                    int found = settings.SettingsReader.getPossibleInt(o as System.Collections.Generic.Dictionary<string, object>, TRANSACTION_ID);
                    if (found == id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Max is not a location: it sizes m_blobs, giving three slots.
        /// </summary>
        public enum ELocation { Home, Away, Temp, Max };
    }
}
