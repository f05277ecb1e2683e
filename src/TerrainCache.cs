using System.Collections.Generic;
using System.IO;
using UnityEngine;
using settings;

/// <summary>
/// The terrain tiles kept on disk under the cache folder.
/// </summary>
public class TerrainCache
{
	// The tile prefabs, loaded once for all the maps of the session; a missing prefab is kept as null.
	private static Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

	private static string CACHE_PATH
	{
		get { return Path.Combine(Application.temporaryCachePath, "TerrainCache"); }
	}

	/// <summary>
	/// Makes a map's tile from its template's prefab, placed, turned and mirrored as the map
	/// gives it (map positions are offset by -0.5 in x and z). Null when the prefab is missing.
	/// </summary>
	public static GameObject GetTerrainTile(TerrainTileTemplate tileTemplate, TerrainTileTemplate.MapTile mapTile)
	{
		GameObject prefab;
		if (!s_prefabs.TryGetValue(tileTemplate.Template, out prefab))
		{
			prefab = Resources.Load<GameObject>(tileTemplate.Template);
			s_prefabs[tileTemplate.Template] = prefab;
		}
		if (prefab == null)
		{
			return null;
		}

		GameObject tile = (GameObject)GameObject.Instantiate(prefab);
		tile.transform.position = new Vector3(mapTile.Position.x - 0.5f, mapTile.Position.y, mapTile.Position.z - 0.5f);
		tile.transform.Rotate(new Vector3(0, mapTile.Rotation, 0));

		Vector3 scale = Vector3.one;
		if (mapTile.FlipX)
		{
			scale.x *= -1f;
		}
		if (mapTile.FlipZ)
		{
			scale.z *= -1f;
		}
		tile.transform.localScale = scale;
		return tile;
	}

	public static void CleanCache()
	{
		if (Directory.Exists(CACHE_PATH)) {
			Directory.Delete(CACHE_PATH, true);
		}
	}
}
