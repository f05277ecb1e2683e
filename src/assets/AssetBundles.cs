/*
 * Caches downloaded Unity asset bundles by key and hands out objects from them. Objects come back
 * either at once from a loaded bundle or later through queued callbacks. The generic getObject
 * queues a LoadRequest per asset type when its bundle is missing. updateLoadRequests scans the
 * queues, starts one download per bundle key (tracked in m_assetBundleLoading), and replays each
 * request through getObject once onBundleLoaded has stored the bundle. Keys accepted by transient
 * are unloaded after use; the generic path waits until no queued request still names the key. The
 * queues handle GameObject, Texture, Material and AudioClip requests.
 */
using System;
using System.Collections.Generic;
using battlelogic;
using UnityEngine;
using Engine;
using utils;

namespace assets
{
	public class AssetBundles
	{
		/// <summary>
		/// Requests are stored as object in per-type lists, so requests of different T can share
		/// one dictionary.
		/// </summary>
		private class LoadRequest<T>
		{
			public string Key;
			public string Name;
			public ResourceLoader.OnAssetLoaded<T> Callback;
			public object UserData;
		}

		/// <summary>
		/// This is the single shared instance; the constructor is private.
		/// </summary>
		public static AssetBundles Instance = new AssetBundles();

		public static bool ready = false;

		private const string BASE_URL = "https://assets-cdn.example/macro/assets/";

		private Dictionary<string, AssetBundle> m_assetBundles;

		private Dictionary<string, bool> m_assetBundleLoading;

		private Dictionary<Type, List<object>> m_loadRequests;

		public static string getURL(string bundle, string revision)
		{
			string cfid = "android";
			// The platform segment is fixed. For example, getURL("ftue", "12") gives BASE_URL +
			// "android/ftue.12.unity3d".
			return BASE_URL + cfid + "/" + bundle + "." + revision + ".unity3d";
		}

		public static string getURL(string bundle)
		{
			// The revision comes from ConfigManager.Assets under the bundle key.
			return getURL(bundle, ConfigManager.Assets[bundle].ToString());
		}

		private AssetBundles()
		{
			m_assetBundles = new Dictionary<string, AssetBundle>();
			m_assetBundleLoading = new Dictionary<string, bool>();
			m_loadRequests = new Dictionary<Type, List<object>>();
		}

		public bool isBundleLoaded(string key)
		{
			return m_assetBundles.ContainsKey(key);
		}

		public void addBundle(string key, AssetBundle bundle)
		{
			m_assetBundles[key] = bundle;
		}

		public UnityEngine.Object getObject(string key, string name)
		{
			if (!m_assetBundles.ContainsKey(key))
			{
				Logger.Crash("no bundle found called " + key);
			}
			if (!m_assetBundles[key].Contains(name))
			{
				Logger.Crash("no object " + name + " found in bundle " + key);
			}
			// For a transient key, the bundle is unloaded with Unload(false) after this single
			// load. Objects already loaded stay alive, but a later call for the key finds no
			// bundle.
			UnityEngine.Object result = m_assetBundles[key].Load(name);
			if (transient(key))
			{
				m_assetBundles[key].Unload(false);
				m_assetBundles.Remove(key);
			}
			return result;
		}

		public void getObject<T>(string key, string name, ResourceLoader.OnAssetLoaded<T> callback, object userData) where T : UnityEngine.Object
		{
			if (!m_assetBundles.ContainsKey(key))
			{
				LoadRequest<T> loadRequest = new LoadRequest<T>();
				loadRequest.Key = key;
				loadRequest.Name = name;
				loadRequest.Callback = callback;
				loadRequest.UserData = userData;
				Type typeFromHandle = typeof(T);
				if (!m_loadRequests.ContainsKey(typeFromHandle))
				{
					m_loadRequests[typeFromHandle] = new List<object>();
				}
				m_loadRequests[typeFromHandle].Add(loadRequest);
				// Called at once so that a download starts if the key is not loaded or loading
				// yet.
				updateLoadRequests();
			}
			else
			{
				T arg = (T)((object)m_assetBundles[key].Load(name, typeof(T)));
				// During a replay the current request has already left its queue, so only other
				// pending requests for the key keep the bundle loaded.
				if (transient(key) && allRequestsComplete(key))
				{
					m_assetBundles[key].Unload(false);
					m_assetBundles.Remove(key);
				}
				callback.Invoke(arg, userData);
			}
		}

		public static bool transient(string key)
		{
			return key == "skins01" || key == "ftue" || key == "cutscenes";
		}

		private void updateLoadRequests()
		{
			// Iterates over a shallow copy so that callbacks run during replay can add a new type
			// key without breaking enumeration. The lists are shared, so removals show up at once
			// in current.Value.
			Dictionary<Type, List<object>> dictionary = new Dictionary<Type, List<object>>(m_loadRequests);
			foreach (KeyValuePair<Type, List<object>> current in dictionary)
			{
				for (int i = 0; i < current.Value.Count; i++)
				{
					object obj = current.Value[i];
					if (current.Key == typeof(GameObject))
					{
						if (updateLoadRequest<GameObject>(obj))
						{
							// updateLoadRequest removed the element at i, so the index steps back
							// to revisit that slot.
							i--;
						}
					}
					else
					{
						if (current.Key == typeof(Texture))
						{
							if (updateLoadRequest<Texture>(obj))
							{
								i--;
							}
						}
						else
						{
							if (current.Key == typeof(Material))
							{
								if (updateLoadRequest<Material>(obj))
								{
									i--;
								}
							}
							else
							{
								if (current.Key == typeof(AudioClip))
								{
									if (updateLoadRequest<AudioClip>(obj))
									{
										i--;
									}
								}
								else
								{
									// Requests of any other type are only logged and stay queued.
									Logger.Bomb("Type " + current.Key + " not handled");
								}
							}
						}
					}
				}
			}
		}

		private bool updateLoadRequest<T>(object loadRequestObj) where T : UnityEngine.Object
		{
			LoadRequest<T> request = loadRequestObj as LoadRequest<T>;
			if (m_assetBundles.ContainsKey(request.Key))
			{
				m_loadRequests[typeof(T)].Remove(loadRequestObj);
				getObject<T>(request.Key, request.Name, request.Callback, request.UserData);
				return true;
			}
			// One download per key. The first pending request's T chooses which onBundleLoaded<T>
			// is bound.
			if (!m_assetBundleLoading.ContainsKey(request.Key))
			{
				m_assetBundleLoading[request.Key] = true;
				// The key travels as userData so the completion callback knows which bundle
				// arrived.
				AssetDownloadModule.Load(getURL(request.Key), new AssetDownloadModule.onDownloadComplete(this.onBundleLoaded<T>), request.Key);
			}
			return false;
		}

		private bool allRequestsComplete(string key)
		{
			foreach (KeyValuePair<Type, List<object>> current in m_loadRequests)
			{
				foreach (object current2 in current.Value)
				{
					if (current2 is LoadRequest<GameObject>)
					{
						LoadRequest<GameObject> loadRequest = current2 as LoadRequest<GameObject>;
						if (loadRequest.Key == key)
						{
							return false;
						}
					}
					else
					{
						if (current2 is LoadRequest<Texture>)
						{
							LoadRequest<Texture> loadRequest2 = current2 as LoadRequest<Texture>;
							if (loadRequest2.Key == key)
							{
								return false;
							}
						}
						else
						{
							if (current2 is LoadRequest<Material>)
							{
								LoadRequest<Material> loadRequest3 = current2 as LoadRequest<Material>;
								if (loadRequest3.Key == key)
								{
									return false;
								}
							}
							else
							{
								if (current2 is LoadRequest<AudioClip>)
								{
									LoadRequest<AudioClip> loadRequest4 = current2 as LoadRequest<AudioClip>;
									if (loadRequest4.Key == key)
									{
										return false;
									}
								}
								else
								{
									Logger.Bomb("Type not handled");
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Clears the loading flag, stores the bundle, then replays every queue, including requests
		/// of other types waiting on the same key.
		/// </summary>
		private void onBundleLoaded<T>(AssetBundle bundle, object userData) where T : UnityEngine.Object
		{
			string key = (string)userData;
			m_assetBundleLoading.Remove(key);
			addBundle(key, bundle);
			updateLoadRequests();
		}
	}
}
