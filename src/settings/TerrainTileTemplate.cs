/*
 * Parses "terrainTiles" into named tile templates with optional 10×10 grids, and "terrainMaps"
 * into map templates that hold placed tiles, blocker rects, deploy rects and a camera rect.
 * MapNames records the maps in the order they are enumerated. That order lets an integer map
 * index, used by GetMechDeployRects, isRotated and Creator.BotOnlyIndices, be turned back into a
 * name. NumMaps counts only maps that are not flagged Core. MapNames is null until Init runs.
 */
using UnityEngine;
using System.Collections.Generic;
using world;

namespace settings
{
    public class TerrainTileTemplate : SettingsReader
    {
        /// <summary>
        /// Init resets this to 0, so it reflects the latest load only.
        /// </summary>
        public static int NumMaps = 0;

        public class MapTile
        {
            public string Tile;
            public Vector3 Position;
            public float Rotation;
            public bool FlipX;
            public bool FlipZ;
        }

        public class MapTemplate
        {
            public List<Rect> Blockers;
            public List<MapTile> Tiles;
            public Rect[] DeployRects;
            public Rect CameraRect;

            public string Icon;
            public string Name;
            public string Locale;

	        public bool Rotated;
        }

        public string Name;
        public string Template;
        public int[,] Grid;

        /// <summary>
        /// Init never clears these dictionaries. Entries with the same name are overwritten, and
        /// other entries survive a reload.
        /// </summary>
        static public Dictionary<string, TerrainTileTemplate> TileTemplates = new Dictionary<string, TerrainTileTemplate>(12);
        static public Dictionary<string, MapTemplate> MapTemplates = new Dictionary<string, MapTemplate>(12);
        static public List<string> MapNames = null;
    
	    static public void Init( Dictionary<string, object> config )
	    {
            if (!config.ContainsKey("terrainTiles"))
            {
                Logger.Crash("config does not contain terrainTiles data");
            }

            MapNames = new List<string>();

            NumMaps = 0;

            var d = (Dictionary<string, object>)config["terrainTiles"];
            var tiles = (List<object>)d["tiles"];
            foreach (var o in tiles)
            {
                var t = (Dictionary<string, object>)o;

                var tileTemplate = new TerrainTileTemplate();
                tileTemplate.Name = getPossibleString(t, "Name");
                tileTemplate.Template = getPossibleString(t, "Template");
                if (t.ContainsKey("Grid"))
                {
                    // The grid size is fixed, so more than ten rows or ten values in a row throws
                    // IndexOutOfRangeException.
                    tileTemplate.Grid = new int[10, 10];
                    var y = 0;
                    var rows = (List<object>)t["Grid"];
                    foreach (var r in rows)
                    {
                        var row = (List<object>)r;
                        var x = 0;
                        foreach (var g in row)
                        {
                            // Values are mirrored on both axes, and the column becomes the first
                            // index. The first value of the first row (x=0, y=0) lands at [9,9],
                            // and the third value of the second row (x=2, y=1) lands at [7,8].
                            tileTemplate.Grid[9 - x, 9 - y] = int.Parse(g.ToString());
                            x++;
                        }
                        y++;
                    }
                }
                TileTemplates[tileTemplate.Name] = tileTemplate;
            }

            // This counts every map, Core ones included, so it matches the map's position in
            // MapNames, unlike NumMaps.
            int mapIndex = 0;
            var m = (Dictionary<string, object>)config["terrainMaps"];
            foreach (var i in m)
            {
                var mapTemplate = new MapTemplate();
                mapTemplate.Name = i.Key;
                mapTemplate.Tiles = new List<MapTile>();
                mapTemplate.Blockers = new List<Rect>();
                
                var mm = (Dictionary<string, object>)i.Value;
                
                mapTemplate.CameraRect = getPossibleRect(mm, "cameraRect");
                
                var rect1 = getPossibleRect(mm, "deployRect");
                var rect2 = getPossibleRect(mm, "deployRect2");
                
                mapTemplate.Icon = getPossibleString(mm, "icon");
                mapTemplate.Locale = getPossibleLocale(mm, "locale");

                // rect2 is always read, but it is used only when the "deployRect2" key exists.
                mapTemplate.DeployRects =
                    mm.ContainsKey( "deployRect2" )
                    ? new Rect[2] { rect1, rect2 }
                    : new Rect[1] { rect1 };

                // A map counts as rotated when its first deploy rect is taller than it is wide. A
                // 10×20 rect gives true, and a square gives false.
                mapTemplate.Rotated = mapTemplate.DeployRects[0].width < mapTemplate.DeployRects[0].height;
                
                MapNames.Add(mapTemplate.Name);
                if (getPossibleBool(mm, "botOnly"))
                {
                    // Indices are appended and not cleared here, so each Init adds its bot-only
                    // indices again.
                    Creator.BotOnlyIndices.Add(mapIndex);
                }
                
                if (mm.ContainsKey("blockers"))
                {
                    var blockers = mm["blockers"];
                    var blockerList = (List<object>)blockers;
                    foreach(var bl in blockerList)
                    {
                        var dd = (Dictionary<string, object>)bl;
                        // Every key in a blocker entry adds one rect, whatever the key is named.
                        foreach( var e in dd.Keys )
                        {
                            mapTemplate.Blockers.Add( getPossibleRect( dd, e ) );
                        }
                    }
                }

                // "tiles" is required for every map, and the indexer throws if it is absent.
                var tt = mm["tiles"];
                var tiles2 = (List<object>)tt;
                foreach(var j in tiles2)
                {
                    var t = (Dictionary<string, object>)j;

                    var mapTile = new MapTile();
                    mapTile.Tile = getPossibleString(t, "Tile");
                    mapTile.Position = getPossibleVector3(t, "Position");
                    mapTile.Rotation = getPossibleFloat(t, "Rotation");
                    mapTile.FlipX = getPossibleBool(t, "FlipX");
                    mapTile.FlipZ = getPossibleBool(t, "FlipZ");

                    mapTemplate.Tiles.Add(mapTile);
                }

                var isCore = getPossibleBool(mm, "Core");
                if (!isCore)
                {
                    NumMaps++;
                }
                
                MapTemplates[mapTemplate.Name] = mapTemplate;

                mapIndex++;
            }
	    }

        public static Rect[] GetMechDeployRects(int index)
        {
            // The index must be in range for MapNames, and the name must still exist in
            // MapTemplates.
            var t = MapTemplates[MapNames[index]];
            return t.DeployRects;
        }
		
		public static bool isRotated( int index )
		{
			var t = MapTemplates[ MapNames[ index ] ];
			return t.Rotated;
		}
    }
}
