using System.IO;
using UnityEngine;

/// <summary>
/// The GPU skinning data kept on disk under the cache folder.
/// </summary>
public class GPUSkinManager
{
	private static string CACHE_PATH
	{
		get { return Path.Combine(Application.temporaryCachePath, "GPUSkin"); }
	}

	public static void CleanCache()
	{
		if (Directory.Exists(CACHE_PATH)) {
			Directory.Delete(CACHE_PATH, true);
		}
	}
}
