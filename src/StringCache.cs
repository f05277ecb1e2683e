using System.IO;
using Engine;
using Platform;
using UnityEngine;

/// <summary>
/// Strings kept on disk under the cache folder, one file per name (the config under its revision name).
/// </summary>
public class StringCache
{
	private static string CACHE_PATH
	{
		get { return Path.Combine(Application.temporaryCachePath, "StringCache"); }
	}

	public static bool Exists(string name)
	{
		return File.Exists(Path.Combine(CACHE_PATH, name));
	}

	public static string Get(string name)
	{
		return File.ReadAllText(Path.Combine(CACHE_PATH, name));
	}

	public static void Set(string name, string data)
	{
		try {
			Directory.CreateDirectory(CACHE_PATH);
			File.WriteAllText(Path.Combine(CACHE_PATH, name), data);
		} catch (IOException ex) {
			DiskSpaceManager.CleanCache(ex);
			Logger.Exception(ex);
		}
	}

	public static void CleanCache()
	{
		if (Directory.Exists(CACHE_PATH)) {
			Directory.Delete(CACHE_PATH, true);
		}
	}
}
