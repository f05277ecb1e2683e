/*
 * Clears Unity's asset cache and the terrain, GPU skin and string caches, then reports the purge
 * to StatsManager with data's string form, or null, as the key.
 */
using Engine;
using utils;

using UnityEngine;

namespace Platform
{
    public class DiskSpaceManager
    {
        public static void CleanCache(object data = null)
        {
			Caching.CleanCache();
            TerrainCache.CleanCache(); 

            GPUSkinManager.CleanCache();
            StringCache.CleanCache(); 

			string key = null;
			if(data != null)
			{
				key = data.ToString();
			}
			utils.StatsManager.cache_purge(key);
        }
    }
}
