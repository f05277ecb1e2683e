using System.IO;
using UnityEngine;

/// <summary>
/// The terrain tiles kept on disk under the cache folder.
/// </summary>
public partial class TerrainCache
{
	private static string CACHE_PATH
	{
		get { return Path.Combine(Application.temporaryCachePath, "TerrainCache"); }
	}

	public static void CleanCache()
	{
		if (Directory.Exists(CACHE_PATH)) {
			Directory.Delete(CACHE_PATH, true);
		}
	}
}
