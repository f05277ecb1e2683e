/*
 * Downloads an image for a uid and passes it to a callback, caching the PNG in the temporary cache
 * folder under a name built from the URL's MD5. Load creates a GameObject that survives scene
 * loads, adds this component and fills its fields, which works because Unity runs Start later than
 * AddComponent. Start tries the cache first: on a hit it calls back at once; on a miss it starts a
 * WWW request and a coroutine that writes the cache and calls back with the texture, or with null
 * on error. The host object is destroyed after the callback in every branch.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using Engine;

namespace Platform
{
	public class GoogleImageDownloader : MonoBehaviour
	{
		public delegate void onDownloadComplete(string uid, Texture2D image);

		/// <summary>
		/// Shared by all instances and created on first use in CACHE_FILE_PATH.
		/// </summary>
		private static MD5 s_md5 = null;

		private string m_uid;
		private string m_url;
		private string m_cachePath;
		private WWW m_www;
		private onDownloadComplete m_onDownloadComplete;

		public GoogleImageDownloader()
		{
		}

		public static void Load(string uid, string url, onDownloadComplete callback)
		{
			GameObject host = new GameObject();
			DontDestroyOnLoad(host);
			GoogleImageDownloader downloader = host.AddComponent<GoogleImageDownloader>();
			downloader.m_uid = uid;
			downloader.m_url = url;
			downloader.m_onDownloadComplete += callback;
		}

		private void Start()
		{
			Texture2D cached = cacheRead();
			if (cached == null)
			{
				m_www = new WWW(m_url);
				StartCoroutine(WaitForDownload());
			}
			else
			{
				m_onDownloadComplete(m_uid, cached);
				Destroy(gameObject);
			}
		}

		private IEnumerator WaitForDownload()
		{
			yield return m_www;
			// On error the callback still runs, with a null image, so the caller always hears
			// back.
			if (m_www == null || m_www.error != null)
			{
				Logger.Crash("[GoogleImageDownloader] WWW download had an error: " + m_www.error);
				m_onDownloadComplete(m_uid, null);
			}
			else
			{
				cacheWrite(m_www.texture);
				m_onDownloadComplete(m_uid, m_www.texture);
			}
			Destroy(gameObject);
		}

		/// <summary>
		/// Computed once per instance from m_url. Each hash byte becomes two lowercase hex digits,
		/// so bytes 0x0a and 0xff give "0aff".
		/// </summary>
		private string CACHE_FILE_PATH
		{
			get
			{
				if (m_cachePath == null)
				{
					if (s_md5 == null)
					{
						s_md5 = new MD5CryptoServiceProvider();
					}
					byte[] hash = s_md5.ComputeHash(Encoding.UTF8.GetBytes(m_url));
					StringBuilder builder = new StringBuilder();
					for (int i = 0; i < hash.Length; i++)
					{
						builder.Append(hash[i].ToString("x2"));
					}
					m_cachePath = Application.temporaryCachePath + "/gplay_" + builder.ToString() + ".png";
				}
				return m_cachePath;
			}
		}

		/// <summary>
		/// Write errors are only logged, so a failed cache write never blocks the callback.
		/// </summary>
		private void cacheWrite(Texture2D image)
		{
			try
			{
				File.WriteAllBytes(CACHE_FILE_PATH, image.EncodeToPNG());
			}
			catch (Exception e)
			{
				Logger.Exception(e);
			}
		}

		private Texture2D cacheRead()
		{
			if (File.Exists(CACHE_FILE_PATH))
			{
				try
				{
					byte[] bytes = File.ReadAllBytes(CACHE_FILE_PATH);
					// The 1x1 size is only a starting value; LoadImage resizes the texture to the
					// PNG's own size.
					Texture2D image = new Texture2D(1, 1);
					image.LoadImage(bytes);
					return image;
				}
				catch (Exception e)
				{
					Logger.Exception(e);
				}
			}
			return null;
		}
	}
}
