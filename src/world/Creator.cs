/*
 * Builds the world for the player's current map as a chain of coroutines run on a MonoBehaviour
 * that the caller passes in. create saves the callback, its data and the parent in static fields,
 * seeds Unity's random generator, and starts InstantiateFromMap. That coroutine places every known
 * tile, either through TerrainCache or by loading prefabs under a "WorldJSON" object, and writes
 * each tile's 10x10 nav grid and the map's blocker and deploy rectangles into WorldGrid. With
 * UseCache set it calls loadComplete itself. Otherwise BakeStaticDecals and then OptimizeWorld run
 * first, and OptimizeWorld calls loadComplete. All state is static, so a second create before
 * loadComplete replaces the pending callback and data.
 */
using System.Collections.Generic;
using settings;
using System;
using System.Collections;
using Engine;
using UI;
using UnityEngine;
using combat;
using world;
using title;

namespace world {
    public partial class Creator {

        public const int LOADING_SEGMENT_COUNT = 3;

        public delegate void OnEvent(object data);

        /// <summary>
        /// Written by create and read by loadComplete at the end of whichever coroutine finishes
        /// last.
        /// </summary>
        private static MonoBehaviour m_parent;
	    private static OnEvent m_onComplete;
	    private static object m_data;

        public static List<int> BotOnlyIndices = new List<int>();
        /// <summary>
        /// Chooses the path: true uses TerrainCache and skips decal baking and mesh combining;
        /// false instantiates prefabs and runs both extra stages.
        /// </summary>
        public static bool UseCache = true;
        
        private static System.Diagnostics.Stopwatch m_mapInitTimer;

        /// <summary>
        /// Returns as soon as the first coroutine reaches its first yield; the result is reported
        /// later through onComplete.
        /// </summary>
        public static void create(int seed, UserSerialization.ELocation location, OnEvent onComplete, object data, MonoBehaviour parent)        {
		    m_parent = parent;
		    m_onComplete = onComplete;
		    m_data = data;

            // Seeding here makes Unity random calls made after this point repeat for the same
            // seed.
            UnityEngine.Random.seed = seed;

            GameObject worldJSON = new GameObject();
		    worldJSON.name = "WorldJSON";

		    // MapIndex selects the map name, and that name selects the template in
		    // InstantiateFromMap.
		    Player player = Player.getPlayer(location);
		    int mapIndex = player.MapIndex;

            if (TitleInstance.isActive())
            {
                ProgressBar.SegmentLoading = Localizer.lookup("internal", "initMap");
                TitleInstance.OnAssetLoadProgress(0);
            }

            // Created here but reset and started inside the coroutine, so the timing begins when
            // the coroutine first runs.
            m_mapInitTimer = new System.Diagnostics.Stopwatch();
		    m_parent.StartCoroutine(InstantiateFromMap(TerrainTileTemplate.MapNames[mapIndex], worldJSON));
        }

        private static IEnumerator InstantiateFromMap(string mapName, GameObject worldObject) {
            m_mapInitTimer.Reset();
            m_mapInitTimer.Start();

            var mapTemplate = settings.TerrainTileTemplate.MapTemplates[mapName];
            // Limits the world camera to the rectangle that the map template defines.
            WorldCamera.ConstraintRect = mapTemplate.CameraRect;

            // Used only when UseCache is false; keyed by prefab path so each prefab is loaded once
            // per build.
            var tileCache = new Dictionary<string, GameObject>();

            // Yields after every 20 known tiles to spread the work over frames; with 45 known
            // tiles it yields after tiles 20 and 40.
            int asyncBlockSize = 20;
            int blockSize = asyncBlockSize;
            
            foreach (var mapTile in mapTemplate.Tiles)
            {
                // Tile names missing from TileTemplates are skipped entirely and don't count
                // toward the yield block.
                if (settings.TerrainTileTemplate.TileTemplates.ContainsKey(mapTile.Tile))
                {
                    var tileTemplate = settings.TerrainTileTemplate.TileTemplates[mapTile.Tile];

                    if (UseCache)
                    {
                        TerrainCache.GetTerrainTile(tileTemplate, mapTile);
                    }
                    else
                    {
                        //Cache
                        if (!tileCache.ContainsKey(tileTemplate.Template))
                        {
                            // A failed load caches null, so that path isn't retried and its tiles
                            // are skipped by the null check below.
                            tileCache[tileTemplate.Template] = Resources.Load<GameObject>(tileTemplate.Template);
                        }

                        var template = tileCache[tileTemplate.Template];
                        if (template != null)
                        {
                            var tile = (GameObject)GameObject.Instantiate(template);

                            // Placement is shifted by half a unit on x and z from the map
                            // position.
                            tile.transform.position = new Vector3(mapTile.Position.x - 0.5f, mapTile.Position.y, mapTile.Position.z - 0.5f);
                            // Rotation is in degrees about the vertical axis.
                            tile.transform.Rotate(new Vector3(0, mapTile.Rotation, 0));

                            Vector3 scale = Vector3.one;
                            // A negative scale on an axis mirrors the tile along it.
                            if (mapTile.FlipX)
                            {
                                scale.x *= -1f;
                            }
                            if (mapTile.FlipZ)
                            {
                                scale.z *= -1f;
                            }

                            tile.transform.localScale = scale;
                            tile.transform.parent = worldObject.transform;
                        }
                    }

                    // Nav cells are written on both paths, including when the prefab failed to
                    // load.
                    SetTileNavCell(tileTemplate, mapTile.Position, mapTile.Rotation, mapTile.FlipX, mapTile.FlipZ);

                    blockSize--;
                    if (blockSize == 0)
                    {
                        blockSize = asyncBlockSize;
                        yield return null;
                    }
                }
            }
            if (!UseCache)
            {
                tileCache.Clear();
                tileCache = null;
            }

            if (TitleInstance.isActive())
            {
                ProgressBar.segmentComplete(0);
                ProgressBar.SegmentLoading = Localizer.lookup("internal", "initDecals");
                TitleInstance.OnAssetLoadProgress(0);
            }

            // Blockers overwrite every cell with int.MinValue.
            foreach (var rect in mapTemplate.Blockers)
            {
                SetTileNavRect(rect);
            }

            // Deploy areas set the value 3 only on cells that read as non-negative, so cells a
            // blocker made negative stay negative.
            foreach (var rect in mapTemplate.DeployRects)
            {
                SetTileNavRect(rect, 3, false);
            }

            // On this path completion moves to BakeStaticDecals, and this coroutine ends without
            // calling loadComplete.
            if (!UseCache)
            {
                m_parent.StartCoroutine(BakeStaticDecals(worldObject));
            }

            // The elapsed time covers the frames yielded above, but not the decal or optimize
            // stages.
            m_mapInitTimer.Stop();
            Debug.Log("Map init time:" + m_mapInitTimer.ElapsedMilliseconds + " CACHE:" + UseCache);
            DecalManager.Reset();
		    
            // The cached path finishes here, since no later stage runs.
            if (UseCache)
            {
                loadComplete();
            }

        }

        #region Nav Grid
        /// <summary>
        /// Marks the whole rectangle as blocked with int.MinValue.
        /// </summary>
        private static void SetTileNavRect(Rect rect)
        {
            SetTileNavRect(rect, int.MinValue, true);
        }

        /// <summary>
        /// Each bound is rounded to the nearest cell, and the upper bound is exclusive: xMin 2.4
        /// and xMax 5.6 give x from 2 to 5. The int cast truncates toward zero, so negative bounds
        /// round differently.
        /// </summary>
        private static void SetTileNavRect(Rect rect, int value, bool overwrite)
        {
            for (int y = (int)(rect.yMin + 0.5f); y < (int)(rect.yMax + 0.5f); y++)
            {
                for (int x = (int)(rect.xMin + 0.5f); x < (int)(rect.xMax + 0.5f); x++)
                {
                    if (overwrite)
                    {
                        WorldGrid.instance.setNavAt(x, y, value);
                    }
                    else
                    {
                        // With overwrite false, only cells whose current value is zero or more are
                        // changed.
                        int cell = WorldGrid.instance.getAt(x, y);
                        if (cell >= 0)
                        {
                            WorldGrid.instance.setNavAt(x, y, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the template's 10x10 grid onto the world cells from position minus 5 to position
        /// plus 4 on x and z, and remaps indices to follow the tile's rotation and flips.
        /// </summary>
        private static void SetTileNavCell(TerrainTileTemplate template, Vector3 position, float rotation, bool flipX, bool flipZ)
        {
            if (template.Grid != null)
            {
                // The cast truncates, so 89.6 becomes 89; then the angle is normalized into 0 to
                // 359, so -90 becomes 270.
                int angle = (int)rotation;
                while (angle < 0)
                {
                    angle += 360;
                }
                angle %= 360;

                for (int cellY = 0; cellY < 10; cellY++)
                {
                    for (int cellX = 0; cellX < 10; cellX++)
                    {
                        int x = (int)position.x - 5 + cellX;
                        int y = (int)position.z - 5 + cellY;

                        int flipped_x = 0;
                        int flipped_y = 0;
                        // Only exactly 0 or angles strictly within 10 degrees of 90, 180 or 270
                        // are handled; any other angle, such as 45 or 359, writes no cells.
                        if (angle == 0)
                        {
                            // At 0 degrees the x index is mirrored unless flipX is set: cellX 2
                            // reads column 7 unflipped and column 2 flipped.
                            flipped_x = flipX ? cellX : 9 - cellX;
                            flipped_y = flipZ ? 9 - cellY : cellY;
                        }
                        else if (angle > 80 && angle < 100)
                        {
                            // At 90 and 270 degrees the x and y axes are swapped before flipping.
                            flipped_x = flipX ? 9 - cellY : cellY;
                            flipped_y = flipZ ? 9 - cellX : cellX; 
                        }
                        else if (angle > 170 && angle < 190)
                        {
                            flipped_x = flipX ? 9 - cellX : cellX;
                            flipped_y = flipZ ? cellY : 9 - cellY;
                        }
                        else if (angle > 260 && angle < 280)
                        {
                            flipped_x = flipX ? cellY : 9 - cellY;
                            flipped_y = flipZ ? cellX : 9 - cellX; 
                        }
                        else
                        {
                            continue;
                        }

                        // Grid is indexed [x, y] and must be at least 10 by 10.
                        WorldGrid.instance.setNavAt(x, y, template.Grid[flipped_x, flipped_y]);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rounds up to a multiple of stepValue: RoundUp(23, 20) is 40 and RoundUp(40, 20) stays
        /// 40.
        /// </summary>
        private static float RoundUp(float valueToRound, float stepValue)
        {
            return Mathf.Ceil(valueToRound / stepValue) * stepValue;
        }

        /// <summary>
        /// Rounds down to a multiple of stepValue: RoundDown(23, 20) is 20 and RoundDown(-3, 20) is
        /// -20.
        /// </summary>
        private static float RoundDown(float valueToRound, float stepValue)
        {
            return Mathf.Floor(valueToRound / stepValue) * stepValue;
        }

        //Takes each terrain tile and converts the decal pointers into actual decals
        private static IEnumerator BakeStaticDecals(GameObject worldGameObject)
        {
            // Collects the active DecalTemplate markers under the world and creates up to 200
            // decals per frame, each at its marker's position and parented to the world.
            var decalTemplates = worldGameObject.GetComponentsInChildren<rendering.DecalTemplate>();

            int asyncBlockSize = 200;
            int blockSize = asyncBlockSize;
            foreach (var decalTemplate in decalTemplates)
            {
                var decal = DecalManager.CreateDecalObject(decalTemplate, worldGameObject.transform);
                decal.transform.position = decalTemplate.transform.position;

                blockSize--;
                if (blockSize == 0)
                {
                    blockSize = asyncBlockSize;
                    yield return null;
                }
            }

            // Uncached builds move on to OptimizeWorld, which is what eventually calls
            // loadComplete.
            if (!UseCache)
            {
                if (TitleInstance.isActive())
                {
                    ProgressBar.segmentComplete(0);
                    ProgressBar.SegmentLoading = Localizer.lookup("internal", "initWorld");
                    TitleInstance.OnAssetLoadProgress(0);
                }

                m_parent.StartCoroutine(OptimizeWorld(worldGameObject));
            }
            else
            {
                loadComplete();
            }
        }

        /// <summary>
        /// The lowest and highest position of the meshes, on each axis.
        /// </summary>
        private static void GetMinMax(MeshFilter[] meshes, out Vector3 min, out Vector3 max)
        {
            // Uses transform positions, not mesh bounds; an empty array leaves both results at
            // zero.
            min = Vector3.zero;
            max = Vector3.zero;
            for (int i = 0; i < meshes.Length; i++)
            {
                Vector3 position = meshes[i].transform.position;
                if (i == 0)
                {
                    min = position;
                    max = position;
                    continue;
                }
                min = new Vector3(Mathf.Min(min.x, position.x), Mathf.Min(min.y, position.y), Mathf.Min(min.z, position.z));
                max = new Vector3(Mathf.Max(max.x, position.x), Mathf.Max(max.y, position.y), Mathf.Max(max.z, position.z));
            }
        }

        /// <summary>
        /// Groups the world's meshes into 20x20 chunks on x and z, merges each group with
        /// MeshUtils.CombineMeshFilters under a new "OptimizedWorld" object, then destroys the
        /// source world and calls loadComplete.
        /// </summary>
        private static IEnumerator OptimizeWorld(GameObject worldGameObject)
        {
            Vector3 worldOffset = worldGameObject.transform.position;

            const int chunkSize = 20;
            const int chunkFill = 5;

            MeshFilter[] meshes = worldGameObject.GetComponentsInChildren<MeshFilter>();

            int initialNumMeshes = meshes.Length;

            Vector3 min, max;
            GetMinMax(meshes, out min, out max);

            // Widens the bounds to multiples of 20: min.x -3 becomes -20 and max.x 47 becomes 60.
            max.x = RoundUp(max.x, chunkSize);
            min.x = RoundDown(min.x, chunkSize);

            max.z = RoundUp(max.z, chunkSize);
            min.z = RoundDown(min.z, chunkSize);

            // With those bounds, (60 - -20) / 20 + 1 gives 5 columns.
            int xChunkCount = (int)((max.x - min.x) / chunkSize) + 1;
            int zChunkCount = (int)((max.z - min.z) / chunkSize) + 1;

            var meshBuckets = new List<MeshFilter>[xChunkCount, zChunkCount];
            for (int x = 0; x < xChunkCount; x++)
            {
                for (int z = 0; z < zChunkCount; z++)
                {
                    meshBuckets[x, z] = new List<MeshFilter>();
                }
            }

            foreach (var mesh in meshes)
            {
                // Traced with min.x -20 and world offset 0: a mesh at x 47 gives 47 + 20 + 5 = 72,
                // rounds up to 80, index 4; a mesh at x -20 gives 5, rounds to 20, index 1.
                int gridX = (int)RoundUp(mesh.transform.position.x - min.x + chunkFill - worldOffset.x, chunkSize);
                gridX /= chunkSize;
                int gridZ = (int)RoundUp(mesh.transform.position.z - min.z + chunkFill - worldOffset.z, chunkSize);
                gridZ /= chunkSize;

                // Meshes whose index falls outside the grid go into no bucket, so they are not
                // carried into OptimizedWorld.
                if (gridX >= 0 && gridX < xChunkCount && gridZ >= 0 && gridZ < zChunkCount)
                {
                    meshBuckets[gridX, gridZ].Add(mesh);
                }
            }
            yield return null;

            GameObject optimizedWorld = new GameObject("OptimizedWorld");

            // Yields after every two non-empty buckets; empty buckets don't count.
            int asyncBlockSize = 2;
            int blockSize = asyncBlockSize;
            foreach (var meshBucket in meshBuckets)
            {
                if (meshBucket.Count > 0)
                {
                    GameObject chunk = MeshUtils.CombineMeshFilters(meshBucket);
                    // A combined chunk with no children is removed at once instead of being kept
                    // as an empty object.
                    if (chunk.transform.childCount == 0)
                    {
                        GameObject.DestroyImmediate(chunk);
                    }
                    else
                    {
                        chunk.transform.parent = optimizedWorld.transform;
                    }

                    blockSize--;
                    if (blockSize == 0)
                    {
                        blockSize = asyncBlockSize;
                        yield return null;
                    }
                }
            }

            int finalNumMeshes = optimizedWorld.GetComponentsInChildren<MeshFilter>().Length;

            // Destroying the source object also removes its children, including every original
            // mesh.
            GameObject.Destroy(worldGameObject);
            meshes = null;

            loadComplete();
        }

        /// <summary>
        /// Unloads unused assets and forces a collection, reports the last progress segment, then
        /// invokes the callback and the OnWorldLoaded event if it has subscribers.
        /// </summary>
        private static void loadComplete()
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();

            if (TitleInstance.isActive())
            {
                ProgressBar.segmentComplete(0);
                TitleInstance.OnAssetLoadProgress(0);
            }

            // Called without a null check, so create needs a non-null onComplete.
            m_onComplete(m_data);
            if (UIDispatcher.Instance.OnWorldLoaded != null)
            {
                UIDispatcher.Instance.OnWorldLoaded();
            }
        }
    }
}
