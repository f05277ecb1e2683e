/*
 * Reads the optional "staticCacheSettings" block into a static list of texture and prefab URLs and
 * sets PersistantCacheEnabled, but only when the device's system memory exceeds the configured
 * threshold. IsPersitentAsset then reports whether a URL is in that list. Before Init runs the
 * list is null and every lookup returns false.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


namespace settings
{
    public class StaticCacheSettings : SettingsReader
    {
        public enum AssetType
        {
            Texture,
            Prefab
        }

        public class CacheInfo
        {
            public AssetType Type;
            public string URL;

            public CacheInfo(AssetType type, string url)
            {
                Type = type;
                URL = url;
            }
        }

		public static List<CacheInfo> CacheList;

        public static bool PersistantCacheEnabled = false;

        public static void Init(Dictionary<string, object> config)
        {
            // The list is rebuilt on each call, so a second Init drops earlier entries.
            // PersistantCacheEnabled is only ever set to true here and never reset to false.
            CacheList = new List<CacheInfo>();

            if (config.ContainsKey( "staticCacheSettings" ))
            {
                var settings = (Dictionary<string, object>)config["staticCacheSettings"];

                int threshold = getPossibleInt(settings, "MemoryThreshold");
                // Unity reports systemMemorySize in megabytes, so a threshold of 2048 on a 3000 MB
                // device enables the cache.
                if (SystemInfo.systemMemorySize > threshold)
                {
                    PersistantCacheEnabled = true;

                    var assets = settings["Assets"] as List<object>;
                    foreach (var o in assets)
                    {
                        var asset = o as Dictionary<string, object>;

                        string type = getPossibleString(asset, "Type");
                        // Enum.Parse is case-sensitive and throws for any name other than Texture
                        // or Prefab.
                        var a = (AssetType)Enum.Parse(typeof(AssetType), type);

                        string url = getPossibleString(asset, "URL");

                        CacheList.Add(new CacheInfo(a, url));
                    }
                }
            }
        }

        public static bool IsPersitentAsset(string url)
        {
            if (CacheList == null)
                return false;

            foreach(var cache in CacheList)
            {
                // This is a linear scan with exact string equality, so URLs must match character
                // for character.
                if (cache.URL == url) return true;
            }
            return false;
        }
    }
}
