/*
 * Keeps objects of type T in an in-memory dictionary and mirrors them to gzip-compressed
 * BinaryFormatter files under Unity's temporary cache path. In per-key mode each key gets its own
 * file, which AddToCache writes at once and ContainsKey reads on demand. In single-file mode all
 * values share one file holding a List<T>, which is loaded on the first ContainsKey and written
 * only when Save is called. Get reads memory alone, so callers use ContainsKey first to pull data
 * from disk. File names carry CACHE_VERSION, so files from another manifest revision are not
 * found.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Platform;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using System.IO.Compression;
using Engine;

public class SerializerManager<T> where T : ISerializer, new() {

	private Dictionary<string, T> m_cache = new Dictionary<string, T>();
	private const string CACHE_SUFFIX = ".cache.gz";

	/// <summary>
	/// In single-file mode this is the file name stem, e.g. "items" gives
	/// &lt;temp&gt;/items.cache.gz; otherwise it is a subfolder and gets a trailing slash.
	/// </summary>
	private string CACHE_DIRECTORY;
	
	private string CACHE_PATH = UnityEngine.Application.temporaryCachePath + "/";

	private bool m_isSingleCacheFile = false;

	/// <summary>
	/// Set by AddToCache and cleared at the end of Save, so in single-file mode it shows that
	/// memory holds entries not yet written to disk.
	/// </summary>
	public bool DiskCacheOutOfDate;
	
	public SerializerManager(string cachePath, bool cacheAsSingleFile) {
		m_isSingleCacheFile = cacheAsSingleFile;
		if (m_isSingleCacheFile) {
			CACHE_DIRECTORY = cachePath;
		} else {
			CACHE_DIRECTORY = cachePath + "/";
		}
	}

    public static string CACHE_VERSION
    {
        get
        {
            // A revision of 7 yields ".7", giving names like "key.7.cache.gz"; zero or less adds
            // nothing to the name.
            if (utils.ManifestManager.revision > 0)
            {
                return '.' + utils.ManifestManager.revision.ToString();
            }
            return string.Empty;
        }
    }
	
	public T Get(string key) {
		if (m_cache.ContainsKey(key)) {
			return m_cache[key];
		}
		return default(T);
	}
	
	public bool ContainsKey(string key) {
		if (m_isSingleCacheFile) {
			// Disk is read only while memory is empty; once any entry exists, later lookups use
			// memory alone.
			if (m_cache.Count == 0) {
				LoadFromCache(null);
			}
		} else {
			if (m_cache.ContainsKey(key)) {
				return true;
			}
			LoadFromCache(key);
		}
		return m_cache.ContainsKey(key);
	}

    public void CleanCache()
    {
        if (Directory.Exists(CACHE_PATH + CACHE_DIRECTORY))
        {
            // The pattern matches every version suffix, so files from older revisions are removed
            // too; a failed delete is logged and the loop moves on to the next file.
            string[] files = Directory.GetFiles(CACHE_PATH + CACHE_DIRECTORY, '*' + CACHE_SUFFIX);
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (System.Exception ex)
                {
                    Logger.Exception(ex);
                }
            }
        }
    }
	
	private void LoadFromCache(string key) {
		string path = CACHE_PATH + CACHE_DIRECTORY;
		if (!m_isSingleCacheFile) {
			path += key;
		}
		path += SerializerManager<T>.CACHE_VERSION + CACHE_SUFFIX;
		if (File.Exists(path)) {
			try {
				using (FileStream fs = new FileStream(path, FileMode.Open)) {
					using (GZipInputStream gzip = new GZipInputStream(fs)) {
						if (m_isSingleCacheFile) {
							List<T> list = new List<T>();
							BinaryFormatter bf = new BinaryFormatter();
							list = (List<T>)bf.Deserialize(gzip);
							bf = null;
							foreach (T t in list) {
								// Entries are indexed by their own Key rather than a lookup key; a
								// duplicate Key throws, which is caught below, and the entries
								// added before it stay in memory.
								m_cache.Add(t.Key, t);
							}
						} else {
							T t = new T();
							BinaryFormatter bf = new BinaryFormatter();
							t = (T)bf.Deserialize(gzip);
							bf = null;
							m_cache[key] = t;
						}
					}
				}
			} catch (System.Exception e) {
				Logger.Exception(e);
            }
		}
	}
	
	public void AddToCache(string key, T obj) {
		DiskCacheOutOfDate = true;
		// In single-file mode only the parent folder is created, since CACHE_DIRECTORY is part of
		// the file name there.
		string path = CACHE_PATH;
		if (!m_isSingleCacheFile) {
			path += CACHE_DIRECTORY;
		}
		if (!Directory.Exists(path)) {
			try {
				Directory.CreateDirectory(path);
			} catch (IOException ex) {
				DiskSpaceManager.CleanCache(ex);
				Logger.Exception(ex);
			} catch (System.Exception e) {
				Logger.Exception(e);
            }
		}
		if (m_cache.ContainsKey(key)) {
			m_cache[key] = obj;
		} else {
			m_cache.Add(key, obj);
		}
		// Single-file mode does not write here; the data stays in memory until Save is called.
		if (!m_isSingleCacheFile) {
			Save(key, obj);
		}
	}

	public void Save(string key, T obj) {
		// In this mode key and obj are ignored; the whole memory cache is written out, replacing
		// the existing file.
		if (m_isSingleCacheFile) {
			List<T> list = new List<T>();
			foreach (T t in m_cache.Values) {
				list.Add(t);
			}
			
			try {
				string fullPath = CACHE_PATH + CACHE_DIRECTORY + SerializerManager<T>.CACHE_VERSION + CACHE_SUFFIX;
				using (FileStream fs = new FileStream(fullPath, FileMode.Create)) {
					using (GZipOutputStream gzip = new GZipOutputStream(fs)) {
						BinaryFormatter bf = new BinaryFormatter();
						bf.Serialize(gzip, list);
						bf = null;
					}
				}
			} catch (IOException ex) {
				DiskSpaceManager.CleanCache(ex);
				Logger.Exception(ex);
			} catch (System.Exception e) {
				Logger.Exception(e);
            }
		} else {
			if (obj != null) {
				try {
					string fullPath = CACHE_PATH + CACHE_DIRECTORY;
					if (!m_isSingleCacheFile) {
						fullPath += key;
					}
					fullPath += SerializerManager<T>.CACHE_VERSION + CACHE_SUFFIX;
					using (FileStream fs = new FileStream(fullPath, FileMode.Create)) {
						using (GZipOutputStream gzip = new GZipOutputStream(fs)) {
							BinaryFormatter bf = new BinaryFormatter();
							bf.Serialize(gzip, obj);
							bf = null;
						}
					}
				} catch (IOException ex) {
					DiskSpaceManager.CleanCache(ex);
					Logger.Exception(ex);
				} catch (System.Exception e) {
					Logger.Exception(e);
                }
			}
		}
		DiskCacheOutOfDate = false;
	}
}
