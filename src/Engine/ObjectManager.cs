using combat;
using rpc;
using Player = world.Player;
using settings;
using System;
using System.Collections.Generic;
using UnityEngine;
using units;
using units.states;
using world;

namespace Engine
{
    public class ObjectManager
    {
        public delegate void onEntry(int id, Entry entry);

        public class Entry
        {
            public GameObject obj;
            public Transform transform;
            public Rigidbody rigidBody;
            public UnitAI unitAi;
            public int id;
            public bool isStatic;
        }

        public class Store
        {
            public Quaternion rotation;
            public Quaternion baseRotation;
            public Vector3 position;
            public Vector3 forward;
            public Vector3 baseForward;
            public Vector3 bonePosition;
            public UnitAI unitAi;
            public Locomotor locomotor;
            public float radius;

            public bool invulnerable()
            {
                if (ObjectTemplate.Templates.ContainsKey(unitAi.Template.Id))
                {
                    return ObjectTemplate.Templates[unitAi.Template.Id].invulnerable();
                }
                return false;
            }
        }

        private Dictionary<int, Entry> m_objects;
        private Dictionary<int, Store> m_store;
        private Dictionary<int, Store> m_tempStore;
        private Dictionary<int, int> m_idMapping;
        private Dictionary<int, int> m_mechMapping;
        private Dictionary<string, GameObject> m_templateMapping;
        private List<GameObject> m_enemyUnits; // includes structures.
        private List<GameObject> m_enemyStructures; // structures only.
        private List<GameObject> m_playerUnits;
        private List<GameObject> m_playerMechs;
        private List<GameObject> m_mechMarkers;
        private HashSet<int> m_destroyed;
        private HashSet<int> m_ignoringUnitCollisions;
        private HashSet<int> m_inactive;
        private Plane m_plane = new Plane();
        private Vector3 m_averageEnemyStructurePosition;
        private int m_id;
        private bool m_inDeinit;

        public delegate void onEvent(object data);
        public onEvent OnPlayerUnitAdded;
        public static ObjectManager instance = new ObjectManager();
        private ObjectManager()
        {
            m_objects = new Dictionary<int, Entry>(64);
            m_enemyUnits = new List<GameObject>(32);
            m_enemyStructures = new List<GameObject>(32);
            m_playerUnits = new List<GameObject>(32);
            m_playerMechs = new List<GameObject>(12);
            m_mechMarkers = new List<GameObject>(12);
            m_store = new Dictionary<int, Store>(128);
            m_destroyed = new HashSet<int>();
            m_ignoringUnitCollisions = new HashSet<int>();
            m_idMapping = new Dictionary<int, int>(128);
            m_mechMapping = new Dictionary<int, int>(6);
            m_templateMapping = new Dictionary<string, GameObject>();
            m_inDeinit = false;
        }

        public List<GameObject> PlayerUnits { get { return m_playerUnits; } }
        public List<GameObject> PlayerMechs { get { return m_playerMechs; } }
        public List<GameObject> EnemyUnits { get { return m_enemyUnits; } }
        public List<GameObject> MechMarkers { get { return m_mechMarkers; } }
        
        public void AddMechMarker(GameObject mm)
        {
            m_mechMarkers.Add(mm);
        }

        /// <summary>
        /// Removing a marker persists the remaining set immediately; adding does not.
        /// </summary>
        public void RemoveMechMarker(GameObject mm)
        {
            m_mechMarkers.Remove(mm);

            saveMechMarkers();
        }

        public void saveMechMarkers()
        {
            rpc.World.set_mech_markers(world.WorldSerializer.getMechMarkers());
        }

        public Vector3 AverageEnemyStructurePosition { get { return m_averageEnemyStructurePosition; } }
        public Dictionary<int, int> IdMapping { get { return m_idMapping; } }
        public Dictionary<int, int> MechMapping { get { return m_mechMapping; } }

        /// <summary>
        /// Ids are pre-incremented, so the first id after a reset is 1.
        /// </summary>
        public int nextId()
        {
            m_id++;
            return m_id;
        }

        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public int getGameId(int unityId)
        {
            if (!m_idMapping.ContainsKey(unityId))
                return -1;

            return m_idMapping[unityId];
        }

        /// <summary>
        /// This is a reverse lookup by linear scan. It returns 0 when the game id is unmapped,
        /// unlike getGameId and getMechUnityId, which return -1.
        /// </summary>
        public int getUnityId(int gameId)
        {
            if (m_idMapping.ContainsValue(gameId))
            {
                foreach (KeyValuePair<int, int> pair in m_idMapping)
                {
                    if (pair.Value == gameId)
                        return pair.Key;
                }
            }

            return 0;
        }

        public int getMechGameId(int unityId)
        {
            if (!m_mechMapping.ContainsKey(unityId))
                return -1;

            return m_mechMapping[unityId];
        }

        public int getMechUnityId(int gameId)
        {
            if (m_mechMapping.ContainsValue(gameId))
            {
                foreach (KeyValuePair<int, int> pair in m_mechMapping)
                {
                    if (pair.Value == gameId)
                        return pair.Key;
                }
            }

            return -1;
        }

        public void getIds(string templateName, List<int> ids)
        {
            templateName = settings.UpgradeMatrix.getRoot(templateName);
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in ObjectManager.instance.m_objects)
            {
                if (pair.Value.unitAi != null && pair.Value.unitAi.Template != null)
                {
                    string templateId = UpgradeMatrix.getRoot(pair.Value.unitAi.Template.Id);
                    if (templateId == templateName)
                        ids.Add( pair.Key );
                }
            }
        }

        public void iterateEntries( onEntry callback )
        {
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in m_objects)
                callback( pair.Key, pair.Value );
        }

        private string getCompareName(ObjectManager.Entry entry)
        {
            if (entry.unitAi != null && entry.unitAi.Template != null)
                return entry.unitAi.Template.Id;

            if (entry.obj == null)
                return null;

            StoredDataModule sdm = entry.obj.GetComponent<StoredDataModule>();
            if (sdm != null)
                return sdm.Template;

            return null;
        }

        /// <summary>
        /// Answers for the first object whose exact template matches, ignoring any later objects of
        /// the same template.
        /// </summary>
        public bool isBuilding(string template)
        {
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in ObjectManager.instance.m_objects)
            {
                string templateId = getCompareName(pair.Value);
                if (!template.Equals(templateId))
                    continue;

                return StateDispatcher.isBuilding(pair.Key);
            }
            return false;
        }

        /// <summary>
        /// Objects still under construction are skipped. An object matching the same root twice in
        /// templates is counted twice.
        /// </summary>
        public int count(string[] templates)
        {
            int count = 0;

            foreach (KeyValuePair<int, ObjectManager.Entry> pair in ObjectManager.instance.m_objects)
            {
                if (StateDispatcher.isBuilding(pair.Key))
                    continue;

                string templateId = getCompareName(pair.Value);
                if (templateId == null)
                    continue;

                templateId = UpgradeMatrix.getRoot(templateId);
                foreach (string template in templates)
                {
                    if (templateId == template)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// While an upgrade is in progress the template already reports the target level, so one is
        /// subtracted to give the completed level. For example, upgrading to level 3 counts as 2.
        /// </summary>
        public int getLevel(int id, int level)
        {
            if (StateDispatcher.instance.OnUpgrading != null)
            {
                object upgrading = false;
                StateDispatcher.instance.OnUpgrading(id, ref upgrading);
                if ((bool)upgrading)
                {
                    level--;
                }
            }
            return level;
        }

        /// <summary>
        /// Counts objects whose next upgrade template currently reports Okay for the player. The
        /// break makes each object count at most once even if templates repeats a root.
        /// </summary>
        public int countPossibleUpgrades(string[] templates, Player player)
        {
            int count = 0;
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in m_objects)
            {
                string templateId = getCompareName(pair.Value);
                if (String.IsNullOrEmpty(templateId))
                    continue;

                string nextId = UpgradeMatrix.getNext(templateId);
                if (String.IsNullOrEmpty(nextId))
                    continue;

                string rootId = UpgradeMatrix.getRoot(templateId);
                foreach (string template in templates)
                {
                    if (rootId.Equals(template) && ObjectTemplate.Templates.ContainsKey(nextId))
                    {
                        ObjectTemplate nextTemplate = ObjectTemplate.Templates[nextId];
                        if (nextTemplate != null)
                        {
                            world.Player.EBuyResult upgradeable = nextTemplate.canUpgrade(player);
                            if (upgradeable == world.Player.EBuyResult.Success)
                            {
                                count++;
                            }
                        }
                        break;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Each matching object adds its completed level minus one, so a level 1 object adds 0 and
        /// a level 3 object adds 2.
        /// </summary>
        public int countLevels(string[] templates)
        {
            int count = 0;
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in ObjectManager.instance.m_objects)
            {
                string templateId = getCompareName(pair.Value);
                if (templateId == null)
                    continue;

                string rootId = UpgradeMatrix.getRoot(templateId);
                foreach (string template in templates)
                {
                    if (rootId == template)
                    {
                        int level = getLevel(pair.Key, UpgradeMatrix.getLevel(templateId));
                        --level;
                        count += level;
                        break;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts objects of root id at or above a level. When complete is set, in-progress
        /// upgrades count at their old level.
        /// </summary>
        public int countLevels(string id, int level, bool complete)
        {
            int count = 0;
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in ObjectManager.instance.m_objects)
            {
                string templateId = getCompareName(pair.Value);
                if (templateId == null)
                    continue;

                string rootId = UpgradeMatrix.getRoot(templateId);
                if (rootId == id)
                {
                    int curLevel = UpgradeMatrix.getLevel(templateId);
                    if (complete)
                        curLevel = getLevel(pair.Key, curLevel);

                    if (curLevel >= level)
                        ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Adds the maximum reachable level minus one for each matching object. Paired with
        /// countLevels, this gives the upgrade steps still open.
        /// </summary>
        public int countMaxLevels(string[] templates, int commandRank, int maxCommandShipLevel)
        {
            int count = 0;
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in ObjectManager.instance.m_objects)
            {
                string templateId = getCompareName(pair.Value);
                if (templateId == null)
                    continue;

                string rootId = UpgradeMatrix.getRoot(templateId);
                foreach (string template in templates)
                {
                    if (rootId == template)
                    {
                        int maxLevel = settings.UpgradeMatrix.maxLevel(commandRank, maxCommandShipLevel, rootId);
                        --maxLevel;
                        count += maxLevel;
                        break;
                    }
                }
            }
            return count;
        }

        public int count(string templateName, bool heirarchy, bool live, bool any)
        {
            return count(templateName, heirarchy, live, any, false);
        }

        /// <summary>
        /// With any set, the result is only 0 or 1. With complete set, objects being built or
        /// upgraded are not counted. With live set, destroyed ids are excluded.
        /// </summary>
        public int count(string templateName, bool heirarchy, bool live, bool any, bool complete)
        {
            if (heirarchy)
                templateName = UpgradeMatrix.getRoot(templateName);

            int count = 0;
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in ObjectManager.instance.m_objects)
            {
                if (live && ObjectManager.instance.m_destroyed.Contains(pair.Key))
                {
                    continue;
                }

                string templateId = getCompareName(pair.Value);
                if (templateId == null)
                {
                    continue;
                }

                if (heirarchy)
                {
                    templateId = UpgradeMatrix.getRoot(templateId);
                }

                if (templateId == templateName)
                {
                    if (complete)
                    {
                        if (StateDispatcher.isBuilding(pair.Key))
                        {
                            continue;
                        }

                        if (StateDispatcher.isUpgrading(pair.Key))
                        {
                            continue;
                        }
                    }

                    count++;
                    if (any)
                    {
                        break;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Outside replay, m_id is raised to the highest game id seen, so nextId never hands out an
        /// id already mapped. In replay, ids come from the recording and m_id is left alone.
        /// </summary>
        public void updateMapping(int unity, int game)
        {
            if (CombatState.Mode != CombatState.EMode.Replay)
            {
                if (game > m_id)
                    m_id = game;
            }

            m_idMapping[ unity ] = game;
            // Any id change can alter which object a template resolves to, so the template cache
            // is dropped.
            m_templateMapping.Clear();
        }

        public void updateMechMapping(int unity, int game)
        {
            m_mechMapping[unity] = game;
        }

        public int numMechMapping()
        {
            return m_mechMapping.Count;
        }

        #region Objects

        /// <summary>
        /// Must run before addToInactive or isInactive; m_inactive is null until then and after
        /// deinit.
        /// </summary>
        public void combatInit()
        {
            m_inactive = new HashSet<int>();
        }

        public void addToInactive(int id)
        {
            m_inactive.Add(id);
        }

        public bool isInactive(int id)
        {
            return m_inactive.Contains(id);
        }

        public Entry getEntry(int id)
        {
            if (IsValidID(id))
                return m_objects[id];

            return null;
        }

        public void init()
        {
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in m_objects)
            {
                pair.Value.obj.SendMessage("ObjectManagerInit");
            }
        }

        public bool inDeinit()
        {
            return m_inDeinit;
        }

        /// <summary>
        /// Iterates over a copy because destroying objects can run unregister logic that removes
        /// entries from m_objects during the loop. inDeinit lets that logic tell teardown apart
        /// from a normal death.
        /// </summary>
        public void deinit()
        {
            m_inDeinit = true;

            Dictionary<int, Entry> temp = new Dictionary<int,Entry>(m_objects);
            foreach (KeyValuePair<int, ObjectManager.Entry> pair in temp)
            {
                if (!destroyed(pair.Key))
                {
                    // Entries already destroyed are skipped to avoid a second destroy on the same
                    // object.
                    UnityEngine.Object.DestroyImmediate(pair.Value.obj);
                }
            }

            m_inDeinit = false;
            // Resetting m_id restarts id allocation from 1 in the next battle. m_inactive is left
            // null until combatInit runs again.
            m_id = 0;
            m_store.Clear();
            m_destroyed.Clear();
            m_ignoringUnitCollisions.Clear();
            m_playerMechs.Clear();
            m_objects.Clear();
            m_enemyStructures.Clear();
            m_mechMarkers.Clear();
            m_inactive = null;
            m_idMapping.Clear();
            m_mechMapping.Clear();
            m_templateMapping.Clear();
        }

        public void addToDestroy(GameObject obj)
        {
            m_destroyed.Add(obj.GetInstanceID());
        }

        /// <summary>
        /// The id is marked destroyed first, so lookups skip it at once even when Destroy only
        /// takes effect later in the frame.
        /// </summary>
        public void destroy(GameObject obj, bool immediate)
        {
            addToDestroy(obj);
            if (immediate)
                UnityEngine.Object.DestroyImmediate(obj);
            else
                UnityEngine.Object.Destroy(obj);
        }

        public bool destroyed(int id)
        {
            return m_destroyed.Contains(id);
        }

        #endregion

        /// <summary>
        /// Destroyed ids stay in m_objects until unregistered, so both sets are checked.
        /// </summary>
        public bool IsValidID(int id)
        {
            if ( m_objects.ContainsKey( id ) && !m_destroyed.Contains( id ) )
                return true;
            
            return false;
        }

        /// <summary>
        /// Builds a fresh snapshot of every live object's position and facing for the hit tests
        /// below. The whole map is replaced, so ids destroyed since the last call drop out of it.
        /// </summary>
        public void store()
        {
            Dictionary<int, Store> state = new Dictionary<int, Store>(m_objects.Count);
            foreach (KeyValuePair<int,Entry> pair in m_objects)
            {
                if (!m_destroyed.Contains(pair.Value.id))
                {
                    Entry entry = pair.Value;
                    Store store = null, oldStore = null;
                        // An existing Store is reused, so its locomotor, unitAi and radius stay as
                        // they were first captured.
                        if (m_store.ContainsKey(entry.id))
                        {
                            oldStore = m_store[entry.id];
                        }

                        if (oldStore != null)
                        {
                            store = oldStore;
                        }
                        else
                        {
                            store = new Store();
                            store.locomotor = (Locomotor)entry.obj.GetComponent(typeof(Locomotor));
                            store.unitAi = entry.unitAi;
                            // The radius is half the collider's world X extent, for example 1.5
                            // for bounds 3 units wide. Objects without a collider get 0.5.
                            store.radius = entry.obj.collider != null ? entry.obj.collider.bounds.size.x * 0.5f : 0.5f;
                        }

                        // Static entries (walls, and enemy structures without a weapon) keep the
                        // transform captured on their first snapshot. Everything else is refreshed
                        // on every call.
                        if (!entry.isStatic || oldStore == null)
                        {
                            // This assumes unitAi is set, because rotation and forward are read
                            // from its source transform rather than the root.
                            Transform bone = store.unitAi.SourceTransform;
                            store.position = entry.transform.position;
                            store.rotation = bone.rotation;
                            store.baseRotation = entry.transform.rotation;
                            store.baseForward = entry.transform.forward;
                            store.forward = bone.forward;
                            store.bonePosition = store.unitAi.getBonePosition();
                        }

                        state[pair.Key] = store;
                }
            }
            m_store = state;
        }

        public Store getStore(int id)
        {
            if (!destroyed(id))
            {
                Store store = null;
                if( m_store.TryGetValue(id, out store) )
                    return store;
            }
            return null;
        }

        public bool playerDefeated()
        {
            return defeated(m_playerUnits);
        }

        public bool enemyDefeated()
        {
            return defeated(m_enemyUnits);
        }

        /// <summary>
        /// Null results are cached too. The cache is keyed only by template, so a later call with a
        /// different heirarchy flag gets the first answer. register, unregister and updateMapping
        /// clear it.
        /// </summary>
        public GameObject getObjectWithCache(string template, bool heirarchy)
        {
            if (!m_templateMapping.ContainsKey(template))
            {
                m_templateMapping[template] = getObject(template, heirarchy);
            }

            return m_templateMapping[template];
        }

        /// <summary>
        /// The exact template is tried before the root, and the first entry matching either way is
        /// returned.
        /// </summary>
        public GameObject getObject(string template, bool heirarchy = true)
        {
            bool check = heirarchy;
            foreach (KeyValuePair<int,Entry> pair in m_objects)
            {
                string templateId = null;
                if (pair.Value.unitAi != null && pair.Value.unitAi.Template != null)
                {
                    templateId = pair.Value.unitAi.Template.Id;
                }
                else
                {
                    StoredDataModule sdm = pair.Value.obj.GetComponent<StoredDataModule>();
                    if (sdm != null)
                    {
                        templateId = sdm.Template;
                    }
                }

                if (templateId == template)
                    return pair.Value.obj;

                if (!check)
                    continue;

                templateId = UpgradeMatrix.getRoot(templateId);
                if (templateId == template)
                    return pair.Value.obj;
            }
            return null;
        }

        /// <summary>
        /// Adds ids whose template can upgrade and whose upgrade flag is set. Hangars are held back
        /// until the player has seen the hangar intro or the tutorial says it may show. Objects
        /// already upgrading are excluded.
        /// </summary>
        public void getUpgradableObjects(List<int> list)
        {
            bool upgrading = false;
            foreach (KeyValuePair<int, Entry> pair in m_objects)
            {
                // This expects every registered object to carry a StoredDataModule.
                StoredDataModule sdm = pair.Value.obj.GetComponent<StoredDataModule>();
                ObjectTemplate template = sdm.getTemplate();
                if (template != null && UpgradableStructureContextMenu.canUpgrade( template.Id, ref upgrading ) && upgrading)
                {
                    if (template is HangarObjectTemplate)
                    {
                        Player player = Player.getPlayer(world.UserSerialization.ELocation.Home);
                        if (!player.TutorialData.isDone(EStoryBit.HangarUpgradeIntro))
                        {
                            string msg = String.Empty;
                            if (!settings.Tutorial.shouldShowHangarUpgradeIntro(ref msg, false))
                                continue;
                        }
                    }
                    if (StateDispatcher.isUpgrading(pair.Key))
                        continue;

                    list.Add(pair.Key);
                }
            }
        }
        
        /// <summary>
        /// A side is defeated once no registered unit prevents defeat, so an empty list counts as
        /// defeated.
        /// </summary>
        private bool defeated(List<GameObject> list)
        {
            foreach (GameObject unit in list)
            {
                Entry entry = getEntry(unit.GetInstanceID());
                if (entry != null && entry.unitAi.preventsDefeat())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The dictionary key is the given id, while entry.id is always the instance id. Store
        /// lookups in store() use entry.id.
        /// </summary>
        public void register(int id, GameObject obj)
        {
            Entry entry = new Entry();
            entry.id = obj.GetInstanceID();
            entry.unitAi = obj.GetComponent<UnitAI>();
            entry.obj = obj;
            entry.transform = obj.transform;
            entry.rigidBody = entry.obj.GetComponent<Rigidbody>();
            // Walls and weaponless enemy structures are marked static, so store() stops refreshing
            // their transforms.
            entry.isStatic = entry.unitAi is EnemyWallAI || (entry.unitAi is EnemyStructureAI && entry.unitAi.Weapon == null);

            m_objects[id] = entry;
            m_templateMapping.Clear();
        }

        public void unregister(int id, GameObject obj)
        {
            if (!m_objects.Remove(id))
                Engine.Logger.Crash("unregister unable to remove " + id);

            m_templateMapping.Clear();
        }

        public void registerPlayerUnit(GameObject obj)
        {
            registerUnit(m_playerUnits, obj);
            if (OnPlayerUnitAdded != null)
            {
                OnPlayerUnitAdded(obj);
            }
        }

        public void unregisterPlayerUnit(GameObject obj)
        {
            unregisterUnit(m_playerUnits, obj);
        }

        public void registerEnemyUnit(GameObject obj)
        {
            registerUnit(m_enemyUnits, obj);
        }

        public void unregisterEnemyUnit(GameObject obj)
        {
            unregisterUnit(m_enemyUnits, obj);
        }

        /// <summary>
        /// The object is always added to the structure list, whatever addAsStructure says. The
        /// average position is recomputed on every change.
        /// </summary>
        public void registerEnemyStructure(GameObject obj, bool addAsStructure)
        {
            registerEnemyUnit(obj);
            m_enemyStructures.Add(obj);
            recalculateAverageEnemyStructurePosition();
        }

        /// <summary>
        /// Only removed from the structure list when removeAsStructure is set. Otherwise the object
        /// stays in it and still counts toward the average.
        /// </summary>
        public void unregisterEnemyStructure(GameObject obj, bool removeAsStructure)
        {
            unregisterEnemyUnit(obj);

            if (removeAsStructure)
            {
                if (!m_enemyStructures.Remove(obj))
                    Engine.Logger.Crash("error when removing enemy structure");
            }
            recalculateAverageEnemyStructurePosition();
        }

        /// <summary>
        /// Returns a snapshot taken under the same lock that guards adds and removes, so callers
        /// can iterate it while units register.
        /// </summary>
        public List<GameObject> CopyEnemyUnits()
        {
            List<GameObject> list;
            lock (this)
            {
                list = m_enemyUnits.GetRange(0, m_enemyUnits.Count);
            }
            return list;
        }

        public List<GameObject> CopyPlayerUnits()
        {
            List<GameObject> list;
            lock (this)
            {
                list = m_playerUnits.GetRange(0, m_playerUnits.Count);
            }
            return list;
        }

        /// <summary>
        /// Returns the centre of the XZ bounding box of the live objects, not their mean. For
        /// points at x 0, 2 and 10 the result is x 5. An empty or fully destroyed list gives
        /// Vector3.zero.
        /// </summary>
        public Vector3 getAveragePosition(List<GameObject> objects)
        {
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            if (objects.Count > 0)
            {
                foreach (GameObject obj in objects)
                {
                    if (obj != null && !m_destroyed.Contains(obj.GetInstanceID()))
                    {
                        Vector3 v = obj.transform.position;
                        v.y = 0.0f;
                        // The first valid point seeds the centre, because Encapsulate on a
                        // zero-size box at the origin would pull the origin in. A point exactly at
                        // the origin is treated as not yet seeded.
                        if (bounds.center == Vector3.zero)
                        {
                            bounds.center = v;
                        }
                        else
                        {
                            bounds.Encapsulate(v);
                        }
                    }
                }
            }

            return bounds.center;
        }

        /// <summary>
        /// Hits are objects within width/2 of the vertical plane through the segment, widened by
        /// each object's own radius. For example, width 2 with radius 0.5 accepts plane distances
        /// below 1.5.
        /// </summary>
        public List<int> getObjectsOnLine(Vector3 p1, Vector3 p2, float width, bool playerUnits)
        {
            float radius = width * 0.5f;
            Vector3 norm = p2 - p1;
            // The plane normal is horizontal and perpendicular to p1->p2, so height differences
            // never affect the distance.
            Vector3 cross = Vector3.Cross(norm, Vector3.up);
            cross.Normalize();

            List<int> hits = new List<int>();
            m_plane.SetNormalAndPosition(cross, p1);
            foreach (KeyValuePair<int, ObjectManager.Store> pair in m_store)
            {
                Store store = pair.Value;
                if (store == null)
                {
                    continue;
                }

                if (destroyed(pair.Key))
                {
                    continue;
                }

                // Decoys are grouped with player units, so they are hit by queries for player
                // units and missed by queries for enemies.
                if ((store.unitAi is PlayerControlledAI || store.unitAi.isDecoy()) != playerUnits)
                {
                    continue;
                }

                float d = Mathf.Abs(m_plane.GetDistanceToPoint(store.position));
                d -= store.radius;
                if (d < radius)
                {
                    Vector3 sp1 = p2 - store.position;
                    Vector3 sp2 = p1 - store.position;
                    float dot = Vector3.Dot(sp1, sp2);
                    // A negative dot of the vectors from the object to both endpoints means the
                    // object lies strictly inside the sphere whose diameter is the segment. This
                    // cuts off the infinite plane slab near the ends.
                    if (dot < 0)
                    {
                        hits.Add(pair.Key);
                    }
                }
            }
            return hits;
        }

        public List<int> getObjectsInCircle(Vector3 p1, float radius, bool playerUnits)
        {
            List<int> hits = new List<int>();
            foreach (KeyValuePair<int, ObjectManager.Store> pair in m_store)
            {
                Store store = pair.Value;
                if (store == null)
                {
                    continue;
                }

                if (destroyed(pair.Key))
                {
                    continue;
                }

                if ((store.unitAi is PlayerControlledAI || store.unitAi.isDecoy()) != playerUnits)
                {
                    continue;
                }

                // Distance is measured to the object's edge: an object of radius 0.5 at 3.2 units
                // is hit by a circle of radius 3.
                float d = Vector3.Distance(p1, store.position);
                d -= store.radius;
                if (d < radius)
                {
                    hits.Add(pair.Key);
                }
            }
            return hits;
        }

        /// <summary>
        /// The angle is the full cone width in degrees, compared as a half angle: 90 accepts
        /// targets up to 45 degrees either side of facing. Facing is expected to be unit length for
        /// the dot product to be a cosine.
        /// </summary>
        public List<int> getObjectsInArc(Vector3 p1, float radius, Vector3 facing, float angle, bool playerUnits)
        {
            List<int> hits = new List<int>();
            foreach (KeyValuePair<int, ObjectManager.Store> pair in m_store)
            {
                Store store = pair.Value;
                if (store == null)
                {
                    continue;
                }

                if (destroyed(pair.Key))
                {
                    continue;
                }

                if ((store.unitAi is PlayerControlledAI || store.unitAi.isDecoy()) != playerUnits)
                {
                    continue;
                }

                Vector3 v = store.position;
                v -= p1;
                float d = v.magnitude;
                d -= store.radius;
                if (d < radius)
                {
                    v.Normalize();
                    // The clamp keeps Acos from returning NaN when rounding pushes the dot
                    // slightly past +/-1.
                    float dot = Mathf.Clamp(Vector3.Dot(facing, v), -1.0f, 1.0f);
                    float ang = Mathf.Acos(dot);
                    ang *= Mathf.Rad2Deg;
                    if (ang <= angle * 0.5f)
                    {
                        hits.Add(pair.Key);
                    }
                }
            }
            return hits;
        }

        /// <summary>
        /// This toggles collision between one object and every enemy with an enabled collider. The
        /// early return keeps Physics.IgnoreCollision from being reapplied when the state is
        /// unchanged. The object's own collider must be enabled.
        /// </summary>
        public void ignoreUnitCollisions(int id, bool ignore)
        {
            Entry entry = getEntry(id);
            if (entry != null && entry.rigidBody.collider.enabled == true)
            {
                if (ignore == m_ignoringUnitCollisions.Contains(id))
                {
                    return;
                }

                if (ignore)
                {
                    m_ignoringUnitCollisions.Add(id);
                }
                else
                {
                    m_ignoringUnitCollisions.Remove(id);
                }

                foreach (KeyValuePair<int, ObjectManager.Entry> pair in m_objects)
                {
                    if (pair.Key != id && pair.Value.unitAi is EnemyAI && pair.Value.rigidBody.collider.enabled == true)
                    {
                        Physics.IgnoreCollision(entry.rigidBody.collider, pair.Value.rigidBody.collider, ignore);
                    }
                }
            }
        }

        private void recalculateAverageEnemyStructurePosition()
        {
            m_averageEnemyStructurePosition = getAveragePosition(m_enemyStructures);
        }

        /// <summary>
        /// Duplicate registration is reported through Logger.Crash before the add. The object is
        /// then also entered in m_objects under its instance id.
        /// </summary>
        private void registerUnit(List<GameObject> list, GameObject obj)
        {
            if (list.Contains(obj))
                Engine.Logger.Crash("object already registered");

            lock (this)
            {
                list.Add(obj);
            }

            register(obj.GetInstanceID(), obj);
        }

        /// <summary>
        /// Both a missing object and a failed removal are reported through Logger.Crash before the
        /// entry is unregistered.
        /// </summary>
        private void unregisterUnit(List<GameObject> list, GameObject obj)
        {
            if( !list.Contains(obj) )
                Engine.Logger.Crash( "object not registered" );

            lock (this)
            {
                if (!list.Remove(obj))
                    Engine.Logger.Crash("unregisterUnit object not removed");
            }

            unregister(obj.GetInstanceID(), obj);
        }
    } // Class
}
