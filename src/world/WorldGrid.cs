/*
 * Keeps a fixed 95-by-95 occupancy grid for the world. Each cell holds CLEAR, a registered entity
 * id or one of three negative sentinels, and two parallel grids track offensive occupants and
 * per-cell lists of spawn ids. Register, Unregister, setNavAt and spawner write these grids, while
 * validateForPath and the validForBuild overloads read them to decide whether a unit may stand on
 * a cell or a building may occupy it. The getClearPos overloads and iterateCircular search outward
 * from a requested cell for the nearest acceptable one. Several methods share the m_success,
 * m_sourcePosition, m_sourcePositionSet and m_sourceLeashDistance fields, which only hold meaning
 * during a single call chain.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using settings;

namespace world
{
    /// <summary>
    /// A two-dimensional grid of entity ids that describe which
    /// logical grid cells are free, which are blocked, and which
    /// are reserved for particular purposes. There can be multiple
    /// ids in one cell, however.
    /// </summary>
    public class WorldGrid
    {

        #region singleton

        /// <summary>
        /// Single shared grid, null until Init and again after Dispose.
        /// </summary>
        public static WorldGrid instance = null;

        public static void Init()
        {
            instance = new WorldGrid ();
        }

        /// <summary>
        /// Nulls the grid arrays before dropping the reference, so code still holding the old
        /// instance loses its data as well.
        /// </summary>
        public static void Dispose()
        {
            instance.dispose();
            instance = null;
        }

        #endregion

        /// <summary>
        /// Per-cell callback used by iterate. The data argument carries the caller's extra value,
        /// such as the path type for onAdd and onRemove or the Vector2 pair for validNeighbour.
        /// </summary>
        private delegate void func(int id, int x, int z, bool attacker, bool large, object data);

        public delegate void onEvent();

        public const int PATHTYPE_ALL = 0;
        public const int PATHTYPE_OFFENSIVE = 1;

        /// <summary>
        /// Width and depth in cells; every grid array here is SIZE by SIZE.
        /// </summary>
        public const int SIZE = 95;
        public const int CLEAR = 0;
        /// <summary>
        /// VOID is int.MinValue, BLOCK_BUILD is one above it and BLOCK_ALL two above. isObstruction
        /// accepts the range from BLOCK_ALL up to -1, so BLOCK_ALL and any negative registered id
        /// count as obstructions, while VOID and BLOCK_BUILD do not.
        /// </summary>
        public const int VOID = -2147483648;
        public const int BLOCK_BUILD = -2147483646 - 1;
        public const int BLOCK_ALL = -2147483646;

        /// <summary>
        /// Raised after each Register and after each Unregister that actually runs.
        /// </summary>
        public onEvent OnUpdated;

        /// <summary>
        /// Set from outside. While it is true, Unregister and spawn removal leave the grids
        /// untouched.
        /// </summary>
        public bool Disposing;

        /// <summary>
        /// Main occupancy grid: each cell holds CLEAR, an occupant id or a sentinel.
        /// </summary>
        int[,] m_grid;
        /// <summary>
        /// Holds the occupant id only for cells registered with PATHTYPE_OFFENSIVE; every other
        /// cell stays CLEAR.
        /// </summary>
        int[,] m_offensiveGrid;
        /// <summary>
        /// spawner creates these lists lazily, so a cell may hold null or an empty list.
        /// </summary>
        List<int>[,] m_spawnGrid;
        Rect[] m_logicalGrids;
        Vector2[] m_directions;

        /// <summary>
        /// Bounds used to clamp the start cell in getClearPos, separate from SIZE.
        /// </summary>
        Vector2 m_size;

        Vector2 m_sourcePosition;

        /// <summary>
        /// Zero means no distance limit.
        /// </summary>
        float m_sourceLeashDistance;

        bool m_sourcePositionSet;

        /// <summary>
        /// Result flag written by iterate and by the build and neighbour callbacks; callers reset
        /// it before iterating.
        /// </summary>
        bool m_success;

        private WorldGrid()
        {
            Disposing = false;
            m_grid = new int[SIZE,SIZE];
            m_offensiveGrid = new int[SIZE, SIZE];
            m_spawnGrid = new List<int>[SIZE, SIZE];
            m_logicalGrids = new Rect[]{ Settings.StartingLogicalGrid };
            //this size will change once the spawns are established     
            m_size = Settings.WorldSize;
            m_sourcePositionSet = false;
            m_sourceLeashDistance = 0;

            // Ordered +x, +z, -x, -z, so stepping through them in turn makes iterateCircular walk
            // a spiral.
            m_directions = new Vector2[]{
                new Vector2(1f, 0f), new Vector2(0f, 1f),
                new Vector2(-1f, 0f), new Vector2(0f, -1f)
            };
        }

        void dispose()
        {
            m_grid = null;
            m_offensiveGrid = null;
            m_spawnGrid = null;
        }

        /// <summary>
        /// Values 2 and 3 map to BLOCK_ALL and BLOCK_BUILD, and any other non-zero value maps to
        /// VOID. Zero and out-of-range cells are ignored, so this method cannot clear a cell.
        /// </summary>
        public void setNavAt(int x, int z, int val) {
            if (val != CLEAR && x >= 0 && x < SIZE && z >= 0 && z < SIZE) {
                if (val == 2) {
                    m_grid[x, z] = BLOCK_ALL;
                }
                else if (val == 3) {
                    m_grid[x, z] = BLOCK_BUILD;
                }
                else {
                    m_grid[x, z] = VOID;
                }
            }
        }
        //Passing in the source position will ensure that a clear pos is one that is
        //accessible from the source.
        public Vector2 Size {
            get { return m_size; }
        }

        /// <summary>
        /// m_sourceLeashDistance is set here, and the overload called next resets it to zero.
        /// </summary>
        public Vector3 getClearPos(Vector3 source, Vector3 dest, int id, int ignore, bool hovers, bool attacker, bool large, float sourceLeashDistance) {
            m_sourceLeashDistance = sourceLeashDistance;
            return getClearPos(source, dest, id, ignore, hovers, attacker, large);

        }

        /// <summary>
        /// While this call runs, validateForPath also requires a path link from source to each
        /// candidate cell. The flags are reset afterwards so later calls are unaffected.
        /// </summary>
        public Vector3 getClearPos(Vector3 source, Vector3 dest, int id, int ignore, bool hovers, bool attacker, bool large) {
            m_sourcePositionSet = true;
            m_sourcePosition = new Vector2(source.x, source.z);
            Vector3 ret = getClearPos(dest, id, ignore, hovers, attacker, large, null);
            m_sourcePositionSet = false;
            m_sourceLeashDistance = 0;
            return ret;
        }
        
        /// <summary>
        /// When the rounded cell passes, pos is returned unchanged and unrounded. Otherwise the
        /// ring search returns whole-number coordinates with y set to zero.
        /// </summary>
        public Vector3 getClearPos(Vector3 pos, int id, int ignore, bool hovers, bool attacker, bool large, List<Vector3> additionalAreas) {
            int xPos = Mathf.RoundToInt(pos.x);
            int zPos = Mathf.RoundToInt(pos.z);

            if (!validateForPath(xPos, zPos, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                return getClearPos(xPos, zPos, id, ignore, hovers, attacker, large, additionalAreas);
            }
            else {
                return pos;
            }
        }
        

        public Vector3 getClearGroundPos(Vector3 source, Vector3 dest, float range) {
            return iterateCircular(source, dest, range, nonVoidCell);
        }

        /// <summary>
        /// Accepts any non-VOID cell, including blocked or occupied ones, whose distance from
        /// source to the cell at height zero is within range.
        /// </summary>
        bool nonVoidCell(Vector3 source, int xPos, int zPos, float range) {
            int val = getAt(xPos, zPos);
            if (val != VOID) {
                float dist = Vector3.Distance(source, new Vector3(xPos, 0, zPos));
                if (dist <= range) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// dest itself is tested first and, if accepted, returned with its original coordinates.
        /// </summary>
        Vector3 iterateCircular(Vector3 source, Vector3 dest, float range, validateCell func) {
            int xPos = Mathf.RoundToInt(dest.x);
            int zPos = Mathf.RoundToInt(dest.z);
            bool inLogicalGrid = validGrid(xPos, zPos, false);
            if (inLogicalGrid && func(source, xPos, zPos, range)) {
                return dest;
            }

            //now expand out in circles until valid
            int ringNum = 1;
            int extent = 0;
            int direction = 0;
            int angleChange = 0;
            // Walks a square spiral: one step +x, one step +z, then two steps -x and two steps -z,
            // then three +x and three +z, and so on, since the leg length grows after every second
            // turn. From (5,5) the first cells tested are (6,5), (6,6), (5,6), (4,6), (4,5) and
            // (4,4). Cells off the grid are stepped over without being tested.
            while(ringNum < SIZE) {
                xPos += (int)m_directions[direction].x;
                zPos += (int)m_directions[direction].y;
                if(validGrid(xPos, zPos, false) && func(source, xPos, zPos, range)) {
                    return new Vector3(xPos, 0, zPos);
                }
                extent++;
                if(extent >= ringNum) {
                    extent = 0;
                    direction ++;
                    direction %= 4;
                    angleChange ++;
                    if(angleChange >= 2) {
                        ringNum ++;
                        angleChange = 0;
                    }
                }                
            }

            // Reached when the leg length grows to SIZE without a match; Vector3.zero is then
            // returned.
            Logger.Bomb("getClearGroundPosition failed");
            return Vector3.zero;
        }

        public Vector3 getClearPos(int xPos, int zPos, int id, int ignore, bool hovers, bool attacker, bool large, List<Vector3> additionalAreas) {
            // Clamped to m_size rather than SIZE, so the start cell lies within the world bounds
            // even when the requested cell did not.
            Vector3 ret = new Vector3(Mathf.Clamp(xPos, 0, m_size.x - 1), 0, Mathf.Clamp(zPos, 0, m_size.y - 1));
            xPos = Mathf.RoundToInt(ret.x);
            zPos = Mathf.RoundToInt(ret.z);

            if (!validateForPath(xPos, zPos, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                bool found = false;
                // Ring r checks cells at Chebyshev distance r. For each offset i from 0 to r it
                // tries the top and bottom edges first, then the right and left edges, and the
                // first passing cell wins. From (10,10), ring 1 tries (10,11), (10,9), (11,10) and
                // (9,10) before the corners (11,11), (9,11), (11,9) and (9,9), so orthogonal
                // neighbours are preferred.
                int ring = 0;
                while (!found) {
                    // Gives up after ring SIZE and returns the clamped start cell, even though it
                    // failed the test.
                    if (ring > SIZE) {
                        Logger.Crash("getClearPos got very large");
                        break;
                    }

                    for (int i = 0; i <= ring; i++) {                
                        if (validateForPath(xPos + i, zPos + ring, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos + i);
                            ret.z = (zPos + ring);
                            found = true;
                            // This break leaves only the for loop; found then ends the while loop.
                            break;
                        }
                        if (validateForPath(xPos - i, zPos + ring, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos - i);
                            ret.z = (zPos + ring);
                            found = true;
                            break;
                        }
                        if (validateForPath(xPos + i, zPos - ring, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos + i);
                            ret.z = (zPos - ring);
                            found = true;
                            break;
                        }
                        if (validateForPath(xPos - i, zPos - ring, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos - i);
                            ret.z = (zPos - ring);
                            found = true;
                            break;
                        }

                        if (validateForPath(xPos + ring, zPos + i, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos + ring);
                            ret.z = (zPos + i);
                            found = true;
                            break;
                        }
                        if (validateForPath(xPos + ring, zPos - i, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos + ring);
                            ret.z = (zPos - i);
                            found = true;
                            break;
                        }
                        if (validateForPath(xPos - ring, zPos + i, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos - ring);
                            ret.z = (zPos + i);
                            found = true;
                            break;
                        }
                        if (validateForPath(xPos - ring, zPos - i, id, ignore, false, hovers, attacker, large, additionalAreas)) {
                            ret.x = (xPos - ring);
                            ret.z = (zPos - i);
                            found = true;
                            break;
                        }
                    }

                    ring++;
                }
            }

            return ret;
        }
        /// <summary>
        /// Does no bounds check, so x and z must lie inside the grid.
        /// </summary>
        public bool isObstruction(int x, int z)
        {
            int ret = m_grid [x,z];
            return isObstruction(ret);
        }

        public bool isObstruction(int id)
        {
            return (id >= BLOCK_ALL && id < CLEAR);
        }
        
        /// <summary>
        /// True only for an in-range cell that is an obstruction in the main grid and has a
        /// non-CLEAR entry in the offensive grid.
        /// </summary>
        public bool isOffensive(int x, int z) {
            if(x >= 0 && x < SIZE && z >= 0 && z < SIZE && isObstruction(x, z)) {
                return !(m_offensiveGrid [x, z] == CLEAR);
            }
            return false;
        }

        /// <summary>
        /// True when the cell sits between two obstructions, or an obstruction and a grid edge,
        /// along x or along z. Example: with obstructions at (4,7) and (6,7), cell (5,7) is a gap.
        /// Neighbour values come from map, but offensive status comes from this instance's own
        /// grids.
        /// </summary>
        public bool isOneCellGap(int x, int z, bool defender, int[,] map) {
            if (x == 0 || isObstruction(x - 1, z, defender, map)) {
                if (x == SIZE - 1 || isObstruction(x + 1, z, defender, map)) {
                    return true;
                }
            }
            if (z == 0 || isObstruction(x, z - 1, defender, map)) {
                if (z == SIZE - 1 || isObstruction(x, z + 1, defender, map)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a defender, offensive obstructions count as passable.
        /// </summary>
        bool isObstruction(int x, int z, bool defender, int[,] map) {
            if (isObstruction(map[x, z])) {
                if (defender && isOffensive(x, z)) {
                    return false;
                }
                return true;
            }
            return false;
        }

        public int getAt(int x, int z)
        {
            return m_grid [x,z];
        }

        /// <summary>
        /// Returns the first spawn id registered at the cell, or 0 when there is none.
        /// </summary>
        public int spawnAt(int x, int z) {
            if (isSpawnAt(x, z)) {
                return m_spawnGrid [x, z] [0];
            }
            return 0;
        }

        bool isSpawnAt(int x, int z) {
            if (m_spawnGrid [x, z] != null && m_spawnGrid[x, z].Count > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Another spawn at the cell blocks id if its template has AdditionalCells set or a
        /// non-zero AdditionalCellRadius. The exception is a radius spawn that allows walls, which
        /// lets a wall through. Entries equal to id are skipped.
        /// </summary>
        bool spawnBlocks(int x, int z, int id) {
            int gameId = Engine.ObjectManager.instance.getGameId(id);
            bool wallSpawn = WallManager.Instance.isWall(gameId);
            foreach (int spawnId in m_spawnGrid[x, z]) {
                if (spawnId == id) {
                    continue;
                }

                Engine.ObjectManager.Entry spawnEntry = Engine.ObjectManager.instance.getEntry(spawnId);
                StoredDataModule spawnData = spawnEntry.obj.GetComponent<StoredDataModule>();                    
                settings.ObjectTemplate spawnSettings = spawnData.getTemplate();

                if (spawnSettings.AdditionalCells != Vector2.zero) {
                    return true;
                }
                //check for spawn radius
                else {
                    if (spawnSettings.AdditionalCellRadius != 0) {
                        if(wallSpawn && spawnSettings.AdditionalCellAllowWalls) {
                            continue;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts a cell holding CLEAR, BLOCK_BUILD, id or ignore, and VOID only when hovers is
        /// set. When getClearPos has set a source, the cell must also be linked from that source
        /// and, for a non-zero leash, lie within that straight-line distance.
        /// </summary>
        public bool validateForPath(int xPos, int zPos, int id, int ignore, bool testLogical, bool hovers, bool attacker, bool large, List<Vector3> additionalAreas = null) {
            if (validGrid(xPos, zPos, testLogical)) {
                int currId = m_grid[xPos, zPos];
                if ((hovers && currId == VOID) || currId == CLEAR || currId == BLOCK_BUILD || currId == id || currId == ignore) {
                    if (m_sourcePositionSet) {
                        Vector2 dest = new Vector2(xPos, zPos);
                        if (!pathing.PathManager.Instance.linkExists(m_sourcePosition, dest, hovers, attacker, large)) {
                            return false;
                        }
                        // if a source leashDistance is set then ensure the point is reachable within he distance
                        if (m_sourceLeashDistance != 0 && Vector2.Distance(m_sourcePosition, dest) > m_sourceLeashDistance) {
                            return false;
                        }
                    }
                    if (additionalAreas != null) {
                        // Each area's x and y give a centre and its z gives a radius, and cells
                        // strictly inside the radius are rejected. Example: area (10,10,3) rejects
                        // cell (12,11), whose distance is about 2.24.
                        foreach (Vector3 pos in additionalAreas) {
                            float xDist = Mathf.Abs(xPos - pos.x);
                            float yDist = Mathf.Abs(zPos - pos.y);
                            float dist = Mathf.Sqrt(xDist * xDist + yDist * yDist);
                            if (dist < pos.z) {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        bool validateForBuild(int xPos, int zPos, int id, int ignore, bool testLogical) {
            if (validGrid(xPos, zPos, testLogical)) {
                int currId = m_grid[xPos, zPos];
                if (currId == CLEAR || currId == id || currId == ignore) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every footprint cell must be CLEAR or id and free of blocking spawns. A footprint cell
        /// outside the logical grids also fails, because iterate clears m_success for it.
        /// </summary>
        public bool validForBuild(int id, int xPos, int zPos, int size) {
            m_success = true;
            iterate(id, xPos, zPos, size, false, false, onValidateForBuild, null);
            return m_success;
        }

        /// <summary>
        /// Every extra cell is checked even after a failure, so BuildGrid.InvalidCells collects
        /// each bad one; a failed footprint check only clears valid. Extra cells ignore spawns, and
        /// the loop skips offensive cells and, for radius templates that allow walls, cells that
        /// hold a wall.
        /// </summary>
        public bool validForBuild(int id, ObjectTemplate template, int xPos, int zPos, Quaternion rotation, int size) {
            bool valid = true;
            if(!validForBuild(id, xPos, zPos, size)) {
                valid = false;
            }
            if (template != null) {
                List<Vector3> adds = template.getAdditionalBuildCells(new Vector3(xPos, 0, zPos), rotation);
                BuildGrid.InvalidCells.Clear();
                string wall = null;
                foreach (Vector3 pos in adds) {                         
                    int x = Mathf.RoundToInt(pos.x);
                    int z = Mathf.RoundToInt(pos.z);
                    if (isOffensive(x, z)) {
                        continue;
                    }
                    if (template.AdditionalCellRadius != 0 && template.AdditionalCellAllowWalls && WallManager.Instance.wallExists(x, z, ref wall)) {
                        continue;
                    }
                    if (!validForBuild(id, x, z, true)) {                            
                        BuildGrid.InvalidCells.Add(new Vector2(x, z));
                        valid = false;
                    }
                }
            }
            return valid;
        }

        public Rect[] LogicalGrids {
            get { return m_logicalGrids; }
        }


        /// <summary>
        /// Writes id over every footprint cell inside the logical grids; type PATHTYPE_OFFENSIVE
        /// also marks the offensive grid.
        /// </summary>
        public void Register(int id, int xPos, int zPos, int size, int type) {
            iterate(id, xPos, zPos, size, false, false, onAdd, type);
            if (OnUpdated != null) OnUpdated();
        }

        public void Unregister(int id, int xPos, int zPos, int size, int type) {
            if (!Disposing) {
                iterate(id, xPos, zPos, size, false, false, onRemove, type);
                if (OnUpdated != null) OnUpdated();
            }
        }

        /// <summary>
        /// Adds id to, or removes it from, the spawn list of each extra build cell of the template.
        /// Off-grid cells are skipped, and an id is stored at most once per cell.
        /// </summary>
        public void spawner(int id, int xPos, int zPos, settings.ObjectTemplate template, Quaternion rotation, bool add) {
            List<Vector3> adds = template.getAdditionalBuildCells(new Vector3(xPos, 0, zPos), rotation);
            foreach (Vector3 pos in adds) { 
                int x = Mathf.RoundToInt(pos.x);
                int z = Mathf.RoundToInt(pos.z);
                if (x < 0 || x >= SIZE || z < 0 || z >= SIZE) {
                    continue;
                }
                if (add) {
                    if (m_spawnGrid[x, z] == null) {
                        m_spawnGrid[x, z] = new List<int>();
                    }
                    if (!m_spawnGrid[x, z].Contains(id)) {
                        m_spawnGrid[x, z].Add(id);
                    }
                }                
                else if (!Disposing && m_spawnGrid [x, z] != null) {
                    m_spawnGrid[x, z].Remove(id);
                }
            }
        }

        /// <summary>
        /// Finds a blank tile on the grid at the given pos and then checks the surrounding
        /// tiles for one that is accessible from the pos1 - stores that into pos2. This is used
        /// primarily for walking to buildable items such as this - but is in WorldGrid just because
        /// it needs to scan grid things.
        /// </summary>
        /// <returns><c>true</c> if this instance has valid zone as neighbour the specified pos1 size; otherwise, <c>false</c>.</returns>
        /// <param name="pos1">Position1.</param>
        /// <param name="pos2">Position2.</param>
        /// <param name="size">Size.</param>
        public bool hasValidZoneAsNeighbour(int size, Vector2 pos1, Vector2 pos2, bool attacker, bool large, ref Vector2 result) {
            // The search only runs when pos2's cell holds an obstruction. That occupant id drives
            // iterate over a footprint one cell wider than size: size 3 at x 10 covers 9 to 11,
            // while size+1 covers 8 to 11.
            int x = Mathf.RoundToInt(pos2.x);
            int z = Mathf.RoundToInt(pos2.y);
            int id = m_grid[x, z];
            if (isObstruction(id)) {
                // data[1] starts at -1 so validNeighbour keeps looking until one cell succeeds.
                m_success = false;
                Vector2[] data = new Vector2[2]{ pos1, new Vector2(-1f, -1f) };
                iterate(id, x, z, size + 1, attacker, large, validNeighbour, data);
                if (data[1].x >= 0) {
                    result.Set(data[1].x, data[1].y);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Records only the first CLEAR cell with a non-hover path link from data[0]; once
        /// data[1].x becomes non-negative, later cells are ignored.
        /// </summary>
        void validNeighbour(int id, int x, int z, bool attacker, bool large, object data) {
            if (((Vector2[])data)[1].x < 0) {
                int currVal = m_grid[x, z];
                if (currVal == CLEAR && pathing.PathManager.Instance.linkExists(((Vector2[])data)[0], new Vector2(x, z), false, attacker, large)) {
                    m_success = true;
                    ((Vector2[])data)[1].x = x;
                    ((Vector2[])data)[1].y = z;
                }
            }
        }

        /// <summary>
        /// Logs an occupied cell but still overwrites it.
        /// </summary>
        void onAdd(int id, int x, int z, bool attacker, bool large, object data) {
            if (m_grid[x, z] != CLEAR) {
                Logger.Crash("attempting to place at non-empty location " + x + "," + z + " us " + id + " existing: " + m_grid[x, z]);
            }
            m_grid[x, z] = id;
            if ((int)data == PATHTYPE_OFFENSIVE) {
                m_offensiveGrid[x, z] = id;
            }
        }

        /// <summary>
        /// Clears the cell unconditionally, even if another id now occupies it.
        /// </summary>
        void onRemove(int id, int x, int z, bool attacker, bool large, object data) {
            m_grid[x, z] = CLEAR;
            if ((int)data == PATHTYPE_OFFENSIVE) {
                m_offensiveGrid[x, z] = CLEAR;
            }
        }

        /// <summary>
        /// Single-cell check used for extra build cells. Off-grid cells fail, and the logical grids
        /// are not consulted.
        /// </summary>
        public bool validForBuild(int id, int xPos, int zPos, bool ignoreSpawns) {
            if (xPos >= 0 && xPos < SIZE && zPos >= 0 && zPos < SIZE) {
                return okForBuild(id, xPos, zPos, ignoreSpawns);
            }
            return false;
        }

        /// <summary>
        /// Once a cell fails, later cells are not tested.
        /// </summary>
        void onValidateForBuild(int id, int x, int z, bool attacker, bool large, object data) {
            if (m_success && !okForBuild(id, x, z, false)) {
                m_success = false;
            }
        }

        /// <summary>
        /// Spawn blocking is only checked when the cell itself holds CLEAR or id.
        /// </summary>
        bool okForBuild(int id, int x, int z, bool ignoreSpawns) {
            int currVal = m_grid[x, z];
            if (currVal != CLEAR && currVal != id) {
                return false;
            }
            if (!ignoreSpawns && isSpawnAt(x, z) && spawnBlocks(x, z, id)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Covers size cells on each axis around the cell centre. Size 3 at x 10 gives 9, 10 and
        /// 11, while size 2 gives 9.5 and 10.5, truncated to 9 and 10, so even sizes extend toward
        /// lower coordinates. Cells outside the logical grids are skipped and set m_success to
        /// false.
        /// </summary>
        void iterate(int id, int xPos, int zPos, int size, bool attacker, bool large, func callback, object data) {
            float toSub = size;
            toSub *= 0.5f;
            for (float i = xPos + 0.5f - toSub; i < xPos + 0.5f + toSub; i++) {
                for (float j = zPos + 0.5f - toSub; j < zPos + 0.5f + toSub; j++) {
                    int x = (int)i;
                    int z = (int)j;
                    if (validGrid(x, z, true)) {
                        callback(id, x, z, attacker, large, data);
                    }
                    else {
                        m_success = false;
                    }
                }
            }
        }

        /// <summary>
        /// With testLogical set, the cell must also lie in at least one logical grid rectangle.
        /// </summary>
        public bool validGrid(int x, int z, bool testLogical) {
            if (x >= 0 && x < WorldGrid.SIZE && z >= 0 && z < WorldGrid.SIZE) {
                if (testLogical) {
                    Vector2 v = new Vector2(x, z);
                    foreach (Rect r in m_logicalGrids) {
                        if (r.Contains(v)) {
                            return true;
                        }
                    }
                }
                else {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Predicate used by iterateCircular to accept a cell, given the source position and range.
        /// </summary>
        private delegate bool validateCell(Vector3 pos, int x, int z, float range);
    }
}
