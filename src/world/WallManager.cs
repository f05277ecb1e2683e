/*
 * Tracks the walls on a 95 by 95 grid, per wall id, as counts of live and destroyed pieces, and
 * keeps their scene objects, grid registration and meshes in step with that data. Data comes in
 * through loadWalls and then loadDestroyedWalls, through placeWall, or through the dispatcher's
 * move and repair events. It goes out through the run-length encoded serializers. Changes to the
 * counts are followed by updateMesh calls, which pick a straight, corner, junction, end or lone
 * mesh from the four orthogonal neighbours. Init must run before Instance is used, and Dispose
 * removes the event handlers and the physics objects.
 */
using UnityEngine;
using System.Collections.Generic;
using settings;
using rendering;


namespace world {
	public class WallManager {
		
		/// <summary>
		/// Name given to each home-location sensor object that addWall creates.
		/// </summary>
		public const string WALL_PHYSICS = "WallPhysics";
		
		/// <summary>
		/// Keys of the versioned save format: the loaders treat data carrying the VERSION key as
		/// versioned and any other object as a single legacy wall map.
		/// </summary>
		private const string VERSION = "v";
		
		private const string WALL_DATA = "w";

		private const int VERSION_VALUE = 1;
		
		// Physics flags
		private const int LIVE = 0;
		
		/// <summary>
		/// Index of the destroyed-piece map in each m_data entry; LIVE is index zero, and
		/// MAX_STATES sizes the array that checkExists creates.
		/// </summary>
		private const int DEAD = 1;
		
		private const int MAX_STATES = 2;

		// Mesh variations
		private const int ALONE = 0;
		
		/// <summary>
		/// These indices select entries of an ObjectTemplate's Variations list in getTemplate and
		/// the shadow atlas cell in CreateShadowDecal; DESTROYED is never used as a Variations
		/// index.
		/// </summary>
		private const int STRAIGHT = 1;
		
		private const int END = 2;

		private const int CORNER = 3;
		
		private const int TJUNCTION = 4;
		
		private const int XJUNCTION = 5;

		private const int DESTROYED = 6;

		// Grid dimensions scanned for walls
		private const int GRID_WIDTH = 95;

		/// <summary>
		/// The grid scans in GetAllWallPositions, countWalls and onObjectRepair visit cells 0 to 94
		/// on each axis.
		/// </summary>
		private const int GRID_HEIGHT = 95;

		// Prefix that marks a game id as belonging to a wall
		private const int WALL_GAMEID_PREFIX = 0x0F000000;
		
		/// <summary>
		/// Set by Init and cleared by Dispose.
		/// </summary>
		public static WallManager Instance = null;
		
		/// <summary>
		/// Per wall id, a two-element array indexed by LIVE and DEAD; each element maps x to a map
		/// of y to the number of pieces counted at that cell. checkExists creates entries on
		/// demand, and decWall drops a y entry when its count reaches zero but leaves the x map in
		/// place. So a wall exists wherever a y key is present.
		/// </summary>
		private Dictionary <string, Dictionary<int, Dictionary<int, int>>[]> m_data;	// [Current][Destroyed]
		
		/// <summary>
		/// Root that parents every wall sensor; getWall, getWallObject and removePhysics find walls
		/// by walking its children.
		/// </summary>
		private GameObject m_physics;
		
		private UserSerialization.ELocation m_location;

		/// <summary>
		/// Wall id to the ObjectTemplate used for meshes and path types. It is refreshed from the
		/// player's chosen template by loadWalls, placeWall and updateWallTemplate, and read by
		/// getTemplate and addWall, so an id must be present here before a wall of that id is built
		/// in the world.
		/// </summary>
		private Dictionary<string, ObjectTemplate> m_wallTemplates;

		/////////
		// PUBLIC - Only for public access functions.
		/////////		

		public List<Vector3> GetAllWallPositions() {	
			// Skips cells that the world grid reports as 0 or int.MinValue, and cells flagged
			// offensive, then reports any cell holding live or destroyed data for any wall id; y
			// is 0 in every result.
			List<Vector3> map = new List<Vector3>();
			string outWallType = null;
			for(int z = 0; z < GRID_HEIGHT; ++z) {
				for(int x = 0; x < GRID_WIDTH; ++x) {
					int Type = WorldGrid.instance.getAt(x, z);
					if(Type == 0 || Type == int.MinValue || WorldGrid.instance.isOffensive(x, z)) {
						continue;
					}
					if(wallExists(x,z, ref outWallType)) {
						map.Add(new Vector3(x, 0f, z));
					}
				}
			}
			return map;
		}
		
		/// <summary>
		/// Same scan without the offensive-cell filter; a null type matches every id. wallType is
		/// the id of the first m_data entry with a piece at the cell.
		/// </summary>
		public List<Vector3> GetAllWallPositions(string type) {	
			List<Vector3> map = new List<Vector3>();
			string wallType = null;
			for(int z = 0; z < GRID_HEIGHT; ++z) {
				for(int x = 0; x < GRID_WIDTH; ++x) {								
					int Type = WorldGrid.instance.getAt(x, z);
					if(Type == 0 || Type == int.MinValue) {
						continue;
					}
					if(wallExists(x,z, ref wallType)) {
						if (type == null || wallType == type){
							map.Add(new Vector3(x, 0f, z));
						}
					}
				}
			}
			return map;
		}
		
		/////////
		// PRIVATE - Only for operations on the wall manager itself
		/////////
		
		public static void Init(UserSerialization.ELocation location){
			// Replaces whatever Instance held before.
			Instance = new WallManager(location);
		}
		
		public static void Dispose(){
			// Needs Init to have run, since Instance is null otherwise.
			Instance.dispose();
			Instance = null;
		}
				
		private WallManager(UserSerialization.ELocation location){
			m_location = location;
			m_wallTemplates = new Dictionary<string, settings.ObjectTemplate>();
			m_data = new Dictionary<string, Dictionary<int, Dictionary<int, int>>[]>();
			
			// Move, position and repair events are handled only at the home location, so away
			// walls are never moved or repaired by this class.
			if(m_location == UserSerialization.ELocation.Home && WorldDispatcher.instance != null){
				WorldDispatcher.instance.OnObjectMoved += onObjectMoved;
				WorldDispatcher.instance.OnObjectPositionUpdated += onObjectPositionUpdated;
				WorldDispatcher.instance.OnObjectRepair += onObjectRepair;
			}
			
			m_physics = new GameObject();
			m_physics.name = "WallPhysicsBase";
		}

		private void dispose() {
			// Mirrors the constructor's condition, so only handlers that were added get removed.
			if (m_location == UserSerialization.ELocation.Home) {
				if(WorldDispatcher.instance != null){
					WorldDispatcher.instance.OnObjectMoved -= onObjectMoved;
					WorldDispatcher.instance.OnObjectPositionUpdated -= onObjectPositionUpdated;
					WorldDispatcher.instance.OnObjectRepair -= onObjectRepair;
				}
			}
			// Unregisters every sensor from the world grid and terrain texture before the objects
			// are destroyed.
			removePhysics();
			m_data = null;
			m_wallTemplates = null;
		}

		/// <summary>
		/// Writes {"v": 1, "w": {wallId: {"x": ..., "y": ...}}}. Live and destroyed cells are
		/// merged into one set per id with every count reset to 1, so a cell holding several pieces
		/// is saved once; the destroyed state is carried only by serializeDestroyedWalls.
		/// </summary>
		public object serializeWalls() {
			Dictionary<string, object> result = new Dictionary<string, object>() {
				{ VERSION, VERSION_VALUE },
				{ WALL_DATA, new Dictionary<string, object>() },
			};
						
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
				Dictionary<int, Dictionary<int, int>> combinedWalls = new Dictionary<int, Dictionary<int, int>>();
				
				addToWalls(combinedWalls, wallForId.Value[LIVE]);
				addToWalls(combinedWalls, wallForId.Value[DEAD]);
				
				((Dictionary<string, object>)result[WALL_DATA])[wallForId.Key] = serialize(combinedWalls);
			}
			
			return result;
		}
		
		
		/// <summary>
		/// Writes only the DEAD map per id, in the same format; loadDestroyedWalls reads it back
		/// after loadWalls has rebuilt the merged set as live pieces.
		/// </summary>
		public object serializeDestroyedWalls() {
			
			Dictionary<string, object> result = new Dictionary<string, object>() {
				{ VERSION, VERSION_VALUE },
				{ WALL_DATA, new Dictionary<string, object>() },
			};
			
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {				
				((Dictionary<string, object>)result[WALL_DATA])[wallForId.Key] = serialize(wallForId.Value[DEAD]);
			}
			
			return result;
		}
		
		/// <summary>
		/// Unions the cells of walls into result; a null walls adds nothing.
		/// </summary>
		private void addToWalls(Dictionary<int, Dictionary<int, int>> result, Dictionary<int, Dictionary<int, int>> walls){
			if(walls != null){
				foreach(KeyValuePair<int, Dictionary<int, int>> xwalls in walls){
					if(!result.ContainsKey(xwalls.Key)){
						result[xwalls.Key] = new Dictionary<int, int>();
					}
					foreach(KeyValuePair<int, int> wall in xwalls.Value){
						result[xwalls.Key][wall.Key] = 1;
					}
				}
			}
		}
		
		
		/// <summary>
		/// Flattens the map into two parallel lists with one entry per cell, so x[i] and y[i]
		/// together name one wall. All cells for one x come out together, which lets
		/// getEncodedString compress the x list. Example: cells (4,1), (4,2), (7,3) give x =
		/// [4,4,7] and y = [1,2,3].
		/// </summary>
		private object serialize(Dictionary<int, Dictionary<int, int>> walls){
			List<int> xwalls = new List<int>();
			List<int> ywalls = new List<int>();
						
			if(walls != null){
				foreach(KeyValuePair<int, Dictionary<int, int>> xwall in walls){
					foreach( KeyValuePair<int, int> ywall in xwall.Value){	
						xwalls.Add(xwall.Key);
						ywalls.Add(ywall.Key);
					}
				}
			}
			
			string xstring = getEncodedString(xwalls);
			string ystring = getEncodedString(ywalls);
									
			Dictionary<string, object> result = new Dictionary<string, object>() {
				{ "x", xstring },
				{ "y", ystring }
			};
			
			return result;
		}
		
		/// <summary>
		/// Run-length encodes the list: a run of equal adjacent values becomes "count_value", a
		/// lone value stays bare, and entries are joined by commas. [4,4,7] becomes "2_4,7", while
		/// [1,2,3] stays "1,2,3". An empty list gives an empty string. The list passed in is
		/// emptied as it is consumed.
		/// </summary>
		public string getEncodedString(List<int> value) {
			string result = string.Empty;
			
			if(value.Count > 0){		
				do{
					int cell = value[0];
					int count = 0;
					while(value.Count > 0 && value[0] == cell){
						value.RemoveAt(0);
						++count;
					}
					if(count > 1){
						result += count + "_" + cell + ",";
					}else{
						result += cell + ",";
					}
				}while(value.Count > 0);
				
				// Drops the trailing comma left after the last entry.
				if(result.Length > 0){
					result = result.Remove(result.Length-1);
				}
			}			
			return result;
		}
		
		public void loadWalls(object data) {
			
			// Versioned data holds one map per wall id under WALL_DATA; any other object is read
			// as a single legacy map belonging to "wall01".
			if(data is Dictionary<string, object> && ((Dictionary<string, object>)data).ContainsKey(VERSION)){
				Dictionary<string, object> wallData = ((Dictionary<string, object>) ((Dictionary<string, object>)data)[WALL_DATA]);

				foreach(KeyValuePair<string, object> wall in wallData) {
					// The template has to be stored before deserialize, because onWallLoaded
					// builds scene objects through addWall and getTemplate, which read
					// m_wallTemplates.
					string wallType = Player.getPlayer(m_location).getWallTemplate(wall.Key);
					// Store it locally, for now.  When we have a 3rd wall, we'll change how this works.
					m_wallTemplates[wall.Key] = ObjectTemplate.Templates[wallType];
					
					deserialize(wall.Value, onWallLoaded, wall.Key);
				}
			}
			else {

				const string defaultWallId = "wall01";

				string wallType = Player.getPlayer(m_location).getWallTemplate(defaultWallId);
				// Store it locally, for now.  When we have a 3rd wall, we'll change how this works.
				m_wallTemplates[defaultWallId] = ObjectTemplate.Templates[wallType];
				
				deserialize(data, onWallLoaded, defaultWallId);
			}
			
			// Walls were added without visuals during the load, so every mesh is rebuilt once here
			// with all neighbours known.
			updateMeshes();
		}
		
		/// <summary>
		/// Must follow loadWalls: onWallDestroyed skips ids missing from m_data and cells without a
		/// live piece, so this only turns already loaded live pieces into destroyed ones.
		/// </summary>
		public void loadDestroyedWalls(object data){
			
			if(data is Dictionary<string, object> && ((Dictionary<string, object>)data).ContainsKey(VERSION)){
				Dictionary<string, object> wallData = ((Dictionary<string, object>) ((Dictionary<string, object>)data)[WALL_DATA]);

				foreach(KeyValuePair<string, object> wall in wallData) {
					deserialize(wall.Value, onWallDestroyed, wall.Key);
				}
			}
			else {
				// Legacy destroyed data belongs to the same default id that loadWalls uses.
				deserialize(data, onWallDestroyed, "wall01");
			}
			
			updateMeshes();
		}
		
		/// <summary>
		/// Re-reads each known id's template from the player without rebuilding meshes; existing
		/// meshes change only on their next updateMesh.
		/// </summary>
		public void updateWallTemplate() {
			// This function is weird, considering there is only ever a single "wallTemplate" in play at a given time.

			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
				string wallType = Player.getPlayer(m_location).getWallTemplate(wallForId.Key);
				// Store it locally, for now.  When we have a 3rd wall, we'll change how this works.
				m_wallTemplates[wallForId.Key] = ObjectTemplate.Templates[wallType];
			}
		}
		
		/// <summary>
		/// Builds the piece's sensor, collider and grid registration but skips the mesh refresh;
		/// loadWalls rebuilds all meshes afterwards.
		/// </summary>
		void onWallLoaded(int x, int y, string wallType) {
			addWall(x, y, wallType, true, false);
		}
		
		/// <summary>
		/// Moves one live piece into the destroyed map through destroyWall with removeLiveWall set,
		/// keeping its scene object. A cell with no live piece, whether already destroyed or empty,
		/// is left untouched.
		/// </summary>
		void onWallDestroyed(int x, int y, string wallType) {

			if (!m_data.ContainsKey(wallType)) {
				return;
			}

			// it can't be both!
			if (wallExists(x, y, m_data[wallType][LIVE])) { 
				destroyWall(x, y, wallType, true, false);
			}
			// if this cell is already destroyed, do nothing, quick return
			else if (wallExists(x, y, m_data[wallType][DEAD])) {
				return;
			}
		}
		
		/// <summary>
		/// data must be a map with string "x" and "y" entries. An empty x string means no walls, so
		/// parsing is skipped. Coordinates are paired by index up to the shorter list.
		/// </summary>
		void deserialize(object data, OnWall onWall, string wallType){

			Dictionary<string, object> wallData = (Dictionary<string, object>)data;
			
			string xstring = (string)wallData["x"];
			string ystring = (string)wallData["y"];
			
			if(xstring.Length > 0){
				int[] xwalls = getPositions(xstring);
				int[] ywalls = getPositions(ystring);
				
				for(int i = 0, n = Mathf.Min(xwalls.Length, ywalls.Length); i < n; ++i){
					int x = xwalls[i];
					int y = ywalls[i];
					onWall(x, y, wallType);
				}
			}
		}
		
		/// <summary>
		/// Packs x into bits 16 and up and z into the low bits, under the prefix: x = 10, z = 20
		/// gives 0x0F000000 | 0x000A0000 | 0x14 = 0x0F0A0014. Only away walls get this id.
		/// </summary>
		private int getGameId(Vector3 wallPos){
			// we combine the prefix, the y and the x to create a unique id for the wall
			// ! this _has_ to be identical to the algorithm on the server or there
			// will be problems with moving and upgrading walls
			return
				WALL_GAMEID_PREFIX |
				((int)wallPos.x << 16) |
				((int)wallPos.z);
		} // getGameId
		
		/// <summary>
		/// True when any bit of the prefix is set in gameId.
		/// </summary>
		public bool isWall(int gameId){
			return (gameId & WALL_GAMEID_PREFIX) != 0;
		} // isWall
		
		/// <summary>
		/// Looks for a destroyed piece under any id; empty x maps left behind by decWall do not
		/// count.
		/// </summary>
		private bool anyDeadWalls() {
			
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
			
				Dictionary<int, Dictionary<int, int>>[] arr = wallForId.Value;
				
				if (arr != null && arr.Length > DEAD && arr[DEAD] != null && arr[DEAD].Count > 0) {
					foreach (KeyValuePair<int, Dictionary<int, int>> xDead in arr[DEAD]) {
						if (xDead.Value.Count > 0) {
							return true;
						}//end if
					}//end foreach
				}//end if
			}//end foreach
			
			return false;
		}//end anyDeadWalls()

		/// <summary>
		/// The id is not used: one repair event restores every destroyed wall. Each destroyed cell
		/// moves from DEAD to LIVE without building a new scene object, because its sensor already
		/// exists. Meshes are rebuilt only when something moved.
		/// </summary>
		void onObjectRepair(int id){

			if (anyDeadWalls()) {
				
				// Move dead walls to the living ones.
				bool changed = false;
				for(int zCell = 0; zCell < GRID_HEIGHT; ++zCell) {
					for(int xCell = 0; xCell < GRID_WIDTH; ++xCell) {
						string wallId = null;
						// wallId is the first id holding any piece at the cell, and it is that
						// id's DEAD map that gets decremented.
						if (wallExists(xCell, zCell, ref wallId) && isDestroyed(xCell, zCell)) {
							decWall(xCell, zCell, m_data[wallId][DEAD]);
							addWall(xCell, zCell, wallId, false, false);
							changed = true;
						}
					}
				}
				
				if (changed) {
					updateMeshes();
				}
			}
		}

		/// <summary>
		/// Moves the piece's count from the old cell to the new one, keeping it live or destroyed,
		/// then rebuilds the moved mesh and both neighbourhoods. Unlike onObjectMoved it leaves
		/// world grid registration and terrain cells alone. The wall id comes from
		/// WallPaintingContextMenu.TYPE, not from the stored data.
		/// </summary>
		void onObjectPositionUpdated(int id, Vector3 oldPos, Vector3 newPos, bool placed){

			// Ids that match no wall sensor give null, and the event is ignored.
			Transform wall = getWall(id);
			
			if(wall != null){
				int oldX = (int)oldPos.x;
				int oldZ = (int)oldPos.z;
				int newX = (int)newPos.x;
				int newZ = (int)newPos.z;

				string wallId = WallPaintingContextMenu.TYPE;			
			
				bool destroyed = wallExists(oldX, oldZ, m_data[wallId][DEAD]);
				
				if(destroyed){
					decWall(oldX, oldZ, m_data[wallId][DEAD]);
					// Adds a destroyed piece at the new cell without touching the live map, since
					// removeLiveWall is false.
					destroyWall(newX, newZ, wallId, false, false);
				}else{
					decWall(oldX, oldZ, m_data[wallId][LIVE]);
					addWall(newX, newZ, wallId, false, false);
				}
				
				updateMesh(newX, newZ, wallId, wall.gameObject);
				updateNeighbours(oldX, oldZ);
				updateNeighbours(newX, newZ);
			}
		}
		
		/// <summary>
		/// Does what onObjectPositionUpdated does and also moves the grid registration and terrain
		/// cell marking from oldPos to newPos. The cell whose count is decremented comes from the
		/// sensor's current transform position, while the grid cell that is unregistered comes from
		/// oldPos.
		/// </summary>
		void onObjectMoved(int id, Vector3 oldPos, Vector3 newPos, bool placed) {
			
			Transform wall = getWall(id);
			
			if (wall != null) {
				int oldX = (int)oldPos.x;
				int oldZ = (int)oldPos.z;
				int newX = (int)newPos.x;
				int newZ = (int)newPos.z;
			
				string wallId = WallPaintingContextMenu.TYPE;
			
				// The path type comes from the template keyed by the wall id, so that id must be
				// present in ObjectTemplate.Templates.
				ObjectTemplate tmpl = ObjectTemplate.Templates[wallId];
				WorldGrid.instance.Unregister(id, oldX, oldZ, 1, tmpl.PathType);
				TerrainGridTexture.Instance.setCells(oldX, oldZ, 1, false);

				Vector3 oldPosition = wall.transform.position;
				int oldWorldX = (int)oldPosition.x;
				int oldWorldZ = (int)oldPosition.z;
				
				bool destroyed = wallExists(oldWorldX, oldWorldZ, m_data[wallId][DEAD]);
				
				if (destroyed) {
					decWall(oldWorldX, oldWorldZ, m_data[wallId][DEAD]);
					destroyWall(newX, newZ, wallId, false, false);
				} else {
					decWall(oldWorldX, oldWorldZ, m_data[wallId][LIVE]);
					addWall(newX, newZ, wallId, false, false);
				}
				
				WorldGrid.instance.Register(id, newX, newZ, 1, tmpl.PathType);
				TerrainGridTexture.Instance.setCells(newX, newZ, 1, true);
				
				// Rebuilds the moved sensor's mesh directly, since getWallObject searches by
				// position.
				updateMesh(newX, newZ, wallId, wall.gameObject);				
				updateNeighbours(oldX, oldZ);
				updateNeighbours(newX, newZ);
			}
		}

		/// <summary>
		/// Linear search over every sensor by Unity instance id; addWall registers walls in the
		/// world grid under this same sensor id.
		/// </summary>
		public Transform getWall(int id) {
			foreach (Transform child in m_physics.transform) {
				if (child.gameObject.GetInstanceID() == id) {
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Unregisters each sensor with path type 0 and clears its terrain cell before destroying
		/// the whole hierarchy.
		/// </summary>
		private void removePhysics() {
			if (m_physics != null) {
				foreach (Transform child in m_physics.transform) {
					Vector3 position = child.transform.position;
					WorldGrid.instance.Unregister(child.gameObject.GetInstanceID(), (int)position.x, (int)position.z, 1, 0);
					TerrainGridTexture.Instance.setCells((int)position.x, (int)position.z, 1, false);
				}
				GameObject.Destroy(m_physics);
				m_physics = null;
			}
		}

		/// <summary>
		/// Inverse of getEncodedString: "2_4,7" gives [4,4,7]. int.Parse throws on a malformed
		/// entry, including the one empty entry an empty string splits into. A run longer than the
		/// grid's remaining room (95 × 95 minus the entries already read) throws FormatException
		/// before it is expanded, so runs never grow the list past 9025 entries.
		/// </summary>
		private int[] getPositions(string str) {
			string[] entries = str.Split(new char[] { ',' });
			List<int> positions = new List<int>();

			foreach (string entry in entries) {
				if (entry.IndexOf("_") >= 0) {
					// run-length entry: count_cell
					string[] parts = entry.Split(new char[] { '_' });
					int count = int.Parse(parts[0]);
					int cell = int.Parse(parts[1]);
					// each position is a distinct grid cell, so a run can never exceed the grid
					if (count > GRID_WIDTH * GRID_HEIGHT - positions.Count) {
						throw new System.FormatException("Wall run length out of range: " + count);
					}
					for (; count > 0; --count) {
						positions.Add(cell);
					}
				} else {
					positions.Add(int.Parse(entry));
				}
			}

			return positions.ToArray();
		}

		/// <summary>
		/// True when any id holds a destroyed piece at the cell.
		/// </summary>
		public bool isDestroyed(int x, int y) {
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
				if (wallExists(x, y, wallForId.Value[DEAD])) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reports the first id, in m_data order, with a live or destroyed piece at the cell; id is
		/// set to null when there is none.
		/// </summary>
		public bool wallExists(int x, int y, ref string id) {
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
				if (wallExists(x, y, wallForId.Value[LIVE]) || wallExists(x, y, wallForId.Value[DEAD])) {
					id = wallForId.Key;
					return true;
				}
			}
			id = null;
			return false;
		}

		private bool wallExists(int x, int y, Dictionary<int, Dictionary<int, int>> walls) {
			return walls != null && walls.ContainsKey(x) && walls[x].ContainsKey(y);
		}
		
		/// <summary>
		/// Returns a standalone copy of the cell's mesh at pos, or null if no wall is there.
		/// includeDestroyed is false, so a destroyed cell copies its intact shape. The copy is
		/// neither parented nor registered.
		/// </summary>
		public GameObject createWallFrom(Vector3 pos, bool createShadow) {
			int x = (int)pos.x;
			int y = (int)pos.z;
			GameObject wall = null;
			string wallId = null;
			
			if (wallExists (x, y, ref wallId)) {
				// Copy
				Quaternion rotation = Quaternion.identity;
				int wallType = -1;
				GameObject template = getTemplate(x, y, wallId, out rotation, false, out wallType);

				wall = (GameObject)GameObject.Instantiate(template, pos, rotation);

				if (createShadow) {
					CreateShadowDecal (wall, wall.transform, wallType);
				}
			}
			
			return wall;
		}

		/// <summary>
		/// Sizes and tints a shadow decal, then picks its atlas cell from the mesh variation:
		/// destroyed walls get a smaller 1.1 footprint and unknown types fall back to cell 15. An
		/// existing DecalTemplate on the object is reused.
		/// </summary>
		private void CreateShadowDecal(GameObject wall, Transform parent, int wallType) {
			// Shadow
			rendering.DecalTemplate decal = wall.GetComponent<rendering.DecalTemplate>();
			if (decal == null) {
				decal = wall.AddComponent<rendering.DecalTemplate>();
			}
			
			decal.Width = 2.0f;
			decal.Height = 2.0f;
			decal.TextureSize = 256;
			decal.Tint = Color.black;
			decal.NumAtlasTextures = 16;
			decal.IsStatic = true;

			switch (wallType) {
			case WallManager.STRAIGHT:
				decal.TextureAtlasIndex = 0;
				break;
			case WallManager.END:
				decal.TextureAtlasIndex = 1;
				break;
			case WallManager.ALONE:
				decal.TextureAtlasIndex = 2;
				break;
			case WallManager.TJUNCTION:
				decal.TextureAtlasIndex = 3;
				break;
			case WallManager.XJUNCTION:
				decal.TextureAtlasIndex = 4;
				break;
			case WallManager.CORNER:
				decal.TextureAtlasIndex = 5;
				break;
			case WallManager.DESTROYED:
				decal.TextureAtlasIndex = 6;
				decal.Height = 1.1f;
				decal.Width = 1.1f;
				break;
			default:
				decal.TextureAtlasIndex = 15;
				break;
			}

			decal.init(parent, utils.MaterialCache.getMaterial("structures_Walls:WallShadowAtlas"));
		}

		/// <summary>
		/// Refreshes the id's template from the player first, since addWall reads it to build the
		/// sensor and mesh. It then adds with full visuals so the new piece and its neighbours
		/// reshape at once.
		/// </summary>
		public void placeWall(int x, int y, string wallId) {

			string wallType = Player.getPlayer(m_location).getWallTemplate(wallId);
			// Store it locally, for now.  When we have a 3rd wall, we'll change how this works.
			m_wallTemplates[wallId] = ObjectTemplate.Templates[wallType];

			addWall(x, y, wallId, true, true);
		}
		
		/// <summary>
		/// Increments the live count, creating map entries as needed. With addToWorld it also
		/// builds the scene side: at home a plain sensor named WALL_PHYSICS that world.wall.Base
		/// listens on, away a unit from UnitFactory carrying the packed game id. Either way the
		/// sensor gets the mesh as a child, a capsule collider and a world-grid registration under
		/// its instance id. Callers passing false for updateVisuals must call updateMesh or
		/// updateMeshes later.
		/// </summary>
		public void addWall(int x, int y, string wallId, bool addToWorld, bool updateVisuals) {

			checkExists(wallId, LIVE, x, y);

			m_data[wallId][LIVE][x][y]++;
						
			if(addToWorld){
			
				Vector3 position = new Vector3(x, 0, y);
				
				GameObject sensor = null;
				Quaternion rotation = Quaternion.identity;
				int wallType = 0;
				
				GameObject template = getTemplate(x, y, wallId, out rotation, true, out wallType);

				if(m_location == UserSerialization.ELocation.Home){
					sensor = new GameObject(WALL_PHYSICS);
					sensor.transform.parent = m_physics.transform;
					sensor.transform.position = position;
					sensor.transform.rotation = Quaternion.identity;
					world.wall.Base.listen(sensor);
				}else{
					int gameId = getGameId(position);
					sensor = units.UnitFactory.CreateAwayWall(m_wallTemplates[wallId].Id, gameId, position, rotation, template);
					sensor.transform.parent = m_physics.transform;
				}
				
				GameObject wallGo = (GameObject) GameObject.Instantiate(template, Vector3.zero, rotation);
				wallGo.transform.parent = sensor.transform;
				
				CapsuleCollider collider = sensor.AddComponent<CapsuleCollider>() as CapsuleCollider;
				collider.radius = 0.5f;
				collider.height = 1.4f;
				// Raises the capsule's centre to half its height, 0.7, so its base sits at the
				// sensor's origin.
				collider.center = Vector3.up * collider.height * 0.5f;
												
				WorldGrid.instance.Register(sensor.GetInstanceID(), x, y, 1, m_wallTemplates[wallId].PathType);
				TerrainGridTexture.Instance.setCells(x, y, 1, true);				
			}
						
			if(updateVisuals){
				updateMesh(x, y);
				updateNeighbours(x, y);	
			}
		}
		
		/// <summary>
		/// Increments the destroyed count; removeLiveWall also takes one live piece off the same
		/// cell, which must then exist. The scene object is kept, and the switch to the destroyed
		/// mesh happens through updateMesh.
		/// </summary>
		public void destroyWall(int x, int y, string wallId, bool removeLiveWall, bool updateVisuals) {

			checkExists(wallId, DEAD, x, y);

			m_data[wallId][DEAD][x][y]++;
			
			if(removeLiveWall){
				removeWall(x, y, wallId);
			}
			
			if(updateVisuals) {
				updateMesh(x, y);
				updateNeighbours(x, y);	
			}
		}

		public void removeWall(int x, int y, string wallType) {
			decWall(x, y, m_data[wallType][LIVE]);
		}	
		
		/// <summary>
		/// Creates the id's state array, the state map, the x map and a zero y count as needed, so
		/// callers can increment without checks.
		/// </summary>
		void checkExists(string wallId, int type, int x, int y) {
			if (!m_data.ContainsKey(wallId)) {
				m_data[wallId] = new Dictionary<int, Dictionary<int, int>>[MAX_STATES];
			}

			if (m_data[wallId][type] == null) {
				m_data[wallId][type] = new Dictionary<int, Dictionary<int, int>>();
			}
			
			if (!m_data[wallId][type].ContainsKey(x)){
				m_data[wallId][type][x] = new Dictionary<int, int>();
			}
			
			if (!m_data[wallId][type][x].ContainsKey(y)){
				m_data[wallId][type][x][y] = 0;
			}
		}
		
		/// <summary>
		/// Decrements one piece and reports through Logger.Crash when the cell is missing or the
		/// count goes below zero. At zero the y entry is removed, so wallExists and occupied stop
		/// seeing the cell; the x map stays even when empty.
		/// </summary>
		void decWall(int x, int y, Dictionary<int, Dictionary<int, int>> walls) {
			if(!walls.ContainsKey(x)){
				Logger.Crash("no wall at "+x);
			}
			if(!walls[x].ContainsKey(y)){
				Logger.Crash("no wall at "+x+","+y);
			}
			walls[x][y]--;
			if (walls[x][y] < 0){
				Logger.Crash("wall "+x+","+y+" gone negative");
			}
			if(walls[x][y] == 0){
				walls[x].Remove(y);
			}
		}

		/// <summary>
		/// Counts cells, not pieces, over the same grid scan as GetAllWallPositions(string), and
		/// returns 0 at once when no wall id has been recorded.
		/// </summary>
		public int countWalls(string type = null) {

			if (m_data.Count == 0) {
				return 0;
			}

			int count = 0;

			string wallType = null;
			for(int z = 0; z < GRID_HEIGHT; ++z) {
				for(int x = 0; x < GRID_WIDTH; ++x) {
					int Type = WorldGrid.instance.getAt(x, z);
					if(Type == 0 || Type == int.MinValue) {
						continue;
					}
					if(wallExists(x, z, ref wallType)) {
						if (type == null || wallType == type){
							count++;
						}
					}
				}
			}
			return count;
		}
	
		/// <summary>
		/// Removes one live piece from the first id that has one at the cell, together with its
		/// grid registration, terrain marking and scene object, then reshapes the neighbours.
		/// Destroyed pieces are ignored. The world grid's value at the cell is taken as the
		/// sensor's instance id.
		/// </summary>
		public bool removePossibleWallFromWorld(int x, int y, ref string wallId){
			// iterate through the types of walls, we know the type of wall!
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
				if(wallExists(x, y, wallForId.Value[LIVE])){
					removeWall(x, y, wallForId.Key);
	
					int gameId = WorldGrid.instance.getAt(x, y);

					WorldGrid.instance.Unregister(gameId, x, y, 1, m_wallTemplates[wallForId.Key].PathType);
					TerrainGridTexture.Instance.setCells(x, y, 1, false);
	
					Transform wall = getWall(gameId);
					
					// Unparenting first takes the sensor out of m_physics straight away, so
					// searches through its children stop finding it, even though Destroy takes
					// effect only at the end of the frame.
					wall.parent = null;
					
					GameObject.Destroy(wall.gameObject);
					
					updateNeighbours(x, y);
	
					wallId = wallForId.Key;
					return true;
				}
			}
			wallId = null;
			return false;
		}

		/// <summary>
		/// Used for neighbour shapes: a destroyed piece still counts as a neighbour, so walls
		/// beside a destroyed cell keep their joined shape.
		/// </summary>
		bool occupied(int x, int y) {
			// Walls is a string->TwoDMap
			// I want to check across the whole thing
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
				if (occupied(x, y, wallForId.Value[LIVE])){
					return true;
				}
				if (wallForId.Value[DEAD] != null && occupied(x, y, wallForId.Value[DEAD])){
					return true;
				}
			}
			return false;
		}
		
		bool occupied(int x, int y, Dictionary<int, Dictionary<int, int>> map) {
			return map.ContainsKey(x) && map[x].ContainsKey(y);
		}
		
		/// <summary>
		/// With includeDestroyed, a cell holding a destroyed piece under any id gets the fixed
		/// destroyed asset. Otherwise the shape comes from the four orthogonal neighbours, tested
		/// from the most connections down to none.
		/// </summary>
		GameObject getTemplate(int x, int y, string wallId, out Quaternion rotation, bool includeDestroyed, out int wallType) {
			GameObject template = null;
			ObjectTemplate wallTemplate = m_wallTemplates[wallId]; // For now.  Probably should be a passed parameter.
			
			if((includeDestroyed && isDestroyed(x, y))) {
				template = utils.TemplateCache.getTemplate("structures_Walls:Base_Alpha_01_Wall_01_D");
				// Turns rubble by (x + y) × 120 degrees so adjacent cells vary: (1,1) gives 240,
				// and (1,2) gives 360, the same as 0.
				rotation = Quaternion.Euler(0, x * 120 + y * 120, 0);
				wallType = DESTROYED;
				return template;
			}
			
			// Check neighbours.
			// 1 2 3
			// 4 x 5
			// 6 7 8
			bool wall2 = occupied(x, y + 1);
			// wall2 is the +y cell, wall7 the -y cell, wall5 the +x cell and wall4 the -x cell.
			bool wall7 = occupied(x, y - 1);
			bool wall5 = occupied(x + 1, y);
			bool wall4 = occupied(x - 1, y);
			
			rotation = Quaternion.identity;
		
			const float degrees90 = 90f;
			const float degrees180 = 180f;
			const float degrees270 = 270f;
			
			// Three neighbours give a T turned by the missing side (0 when 7 is missing, 180 for
			// 2, 270 for 5, 90 for 4). Two opposite neighbours give a straight, turned 90 when it
			// runs along x. Two adjacent ones give a corner, and a single one gives an end turned
			// toward it.
			if(wall2 && wall7 && wall5 && wall4) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[XJUNCTION]);
				wallType = XJUNCTION;
			} else if(wall5 && wall4 && wall2) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[TJUNCTION]);
				wallType = TJUNCTION;
			} else if(wall5 && wall4 && wall7) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[TJUNCTION]);
				rotation = Quaternion.Euler(0, degrees180, 0);
				wallType = TJUNCTION;
			} else if(wall2 && wall7 && wall4) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[TJUNCTION]);
				rotation = Quaternion.Euler(0, degrees270, 0);
				wallType = TJUNCTION;
			} else if(wall2 && wall7 && wall5) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[TJUNCTION]);
				rotation = Quaternion.Euler(0, degrees90, 0);
				wallType = TJUNCTION;
			} else if(wall5 && wall4) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[STRAIGHT]);
				rotation = Quaternion.Euler(0, degrees90, 0);
				wallType = STRAIGHT;
			} else if(wall7 && wall2) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[STRAIGHT]);
				wallType = STRAIGHT;
			} else if(wall4 && wall7) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[CORNER]);
				rotation = Quaternion.Euler(0, degrees180, 0);
				wallType = CORNER;
			} else if(wall5 && wall2) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[CORNER]);
				wallType = CORNER;
			} else if(wall4 && wall2) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[CORNER]);
				rotation = Quaternion.Euler(0, degrees270, 0);
				wallType = CORNER;
			} else if(wall5 && wall7) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[CORNER]);
				rotation = Quaternion.Euler(0, degrees90, 0);
				wallType = CORNER;
			} else if(wall5) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[END]);
				rotation = Quaternion.Euler(0, degrees90, 0);
				wallType = END;
			} else if(wall4) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[END]);
				rotation = Quaternion.Euler(0, degrees270, 0);
				wallType = END;
			} else if(wall7) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[END]);
				rotation = Quaternion.Euler(0, degrees180, 0);
				wallType = END;
			} else if(wall2) {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[END]);
				wallType = END;
			} else {
				template = utils.TemplateCache.getTemplate(wallTemplate.Variations[ALONE]);
				wallType = ALONE;
			}
			
			return template;
		}
		
		/// <summary>
		/// Finds the sensor whose position lies within 0.1 units of (x, 0, y); returns null once
		/// removePhysics has cleared m_physics.
		/// </summary>
		GameObject getWallObject(int x, int y) {
			if(m_physics != null) {
				Vector3 pos = new Vector3(x, 0, y);
				foreach (Transform t in m_physics.transform) {
					if (Vector3.Distance(pos, t.position) < 0.1f) {
						return t.gameObject;
					}
				}
			}
			return null;
		}
	
		/// <summary>
		/// Only these four orthogonal cells, the ones getTemplate reads, can change shape when this
		/// cell changes.
		/// </summary>
		void updateNeighbours(int x, int y) {
			updateMesh(x - 1, y);
			updateMesh(x + 1, y);
			updateMesh(x, y + 1);
			updateMesh(x, y - 1);
		}
		
		/// <summary>
		/// Does nothing for a cell with no recorded piece or no sensor object, so any cell's
		/// neighbours can be passed in.
		/// </summary>
		public void updateMesh(int x, int y) {			
			string wallId = null;
			if (wallExists(x, y, ref wallId)) {
				GameObject wall = getWallObject(x, y);
			
				if(wall != null) {
					updateMesh(x, y, wallId, wall);
				}
			}
		}

		/// <summary>
		/// Rebuilds the mesh, then plays a single fade-in selection ping, adding a
		/// SelectionRenderer if the sensor lacks one.
		/// </summary>
		public void UpgradeWall(int x, int y) {			
			string wallId = null;
			if (wallExists(x, y, ref wallId)) {
				GameObject wall = getWallObject(x, y);
				
				if(wall != null) {
					updateMesh(x, y, wallId, wall);

					// Nicked from UnitUpgradePopup.cs
					SelectionRenderer selectionRenderer = wall.GetComponent<SelectionRenderer>();
					if ( selectionRenderer != null )
					{
						selectionRenderer.Reset();
					}
					else
					{
						selectionRenderer = wall.AddComponent<SelectionRenderer>();
					}

					selectionRenderer.SinglePing = true;
					selectionRenderer.FadeIn();
				}
			}
		}
						
		/// <summary>
		/// Replaces every mesh child of the sensor with a fresh instance of the chosen variant at
		/// the sensor's origin, then clears any selection highlight and redraws the shadow for the
		/// new shape. The old children are destroyed only at the end of the frame.
		/// </summary>
		private void updateMesh(int x, int y, string wallId, GameObject wall) {
			Quaternion rotation = Quaternion.identity;
			int wallType = 0;
			GameObject template = getTemplate(x, y, wallId, out rotation, true, out wallType);
									
			foreach (Transform child in wall.transform) {
				GameObject.Destroy(child.gameObject);
			}
			
			GameObject wallGo = (GameObject) GameObject.Instantiate(template, Vector3.zero, rotation);
			wallGo.transform.parent = wall.transform;
			wallGo.transform.position = Vector3.zero;
			wallGo.transform.localPosition = Vector3.zero;

			SelectionRenderer selectors = wall.GetComponent<SelectionRenderer>();
			if(selectors != null){
				selectors.Reset();
				selectors.Disable();
			}

			CreateShadowDecal (wall, wallGo.transform, wallType);
		}
		
		/// <summary>
		/// Rebuilds each cell with a live or destroyed piece, so a cell in both maps is rebuilt
		/// twice. Each rebuild reads neighbours from the full data, which is why bulk loads call
		/// this once at the end.
		/// </summary>
		private void updateMeshes() {
			foreach (KeyValuePair<string, Dictionary<int, Dictionary<int, int>>[]> wallForId in m_data) {
				foreach(KeyValuePair<int, Dictionary<int, int>> xwalls in wallForId.Value[LIVE]){
					foreach(KeyValuePair<int, int> wall in xwalls.Value){
						updateMesh(xwalls.Key, wall.Key);
					}
				}
				
				if (wallForId.Value[DEAD] != null) {
					foreach(KeyValuePair<int, Dictionary<int, int>> xwalls in wallForId.Value[DEAD]){
						foreach(KeyValuePair<int, int> wall in xwalls.Value){
							updateMesh(xwalls.Key, wall.Key);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Callback that deserialize invokes once per decoded cell, passing on the wall id it was
		/// given.
		/// </summary>
		private delegate void OnWall(int x, int y, string wallType);
	}
}
