/*
 * Static cache of audio clips keyed by URL. A cached clip is handed to the callback synchronously;
 * otherwise it is loaded through ResourceLoader, stored on arrival and passed to the caller's
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace utils
{
	public class AudioCache
	{
		private static Dictionary<string, AudioClip> m_list = new Dictionary<string, AudioClip>(32);
		
		public static void getClip(string url, ResourceLoader.OnAssetLoaded<AudioClip> onAssetLoaded, object userData) {
			// Two requests for the same URL before the first load finishes both start a load, and
			// the later arrival overwrites the entry.
			if (!m_list.ContainsKey(url)) {
				// URL, user data and callback travel to assetLoaded as one list, read back by
				// index 0, 1 and 2.
				List<object> list = new List<object>();
				list.Add(url);
				list.Add(userData);
				list.Add(onAssetLoaded);
				ResourceLoader.Load<AudioClip>(url, assetLoaded, list);
			}
			else {
				onAssetLoaded(m_list[url], userData);
			}
		}
		
		public static void clear() {
			// Unloads every cached clip before emptying the dictionary.
			foreach (KeyValuePair<string, AudioClip> kv in m_list)
			{
				Resources.UnloadAsset(kv.Value);
			}
			m_list.Clear();
		}
		
		private static void assetLoaded(AudioClip asset, object userData) {
			List<object> list = (List<object>)userData;
			string url = (string)list[0];
			
			if(asset == null) {
				Logger.Crash("AudioClip " + url + " not found");
			}
			
			m_list[url] = asset;
			((ResourceLoader.OnAssetLoaded<AudioClip>)list[2])(asset, list[1]);
		}
	}
}
