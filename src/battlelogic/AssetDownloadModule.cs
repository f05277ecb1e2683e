using System.Collections;
using UnityEngine;

namespace battlelogic
{
	/// <summary>
	/// Downloads one asset bundle on a temporary object that survives scene loads and is destroyed
	/// after the callback.
	/// </summary>
	public class AssetDownloadModule : MonoBehaviour
	{
		public delegate void onDownloadComplete(AssetBundle bundle, object userData);

		private string m_url;
		private onDownloadComplete m_onDownloadComplete;
		private object m_userData;

		public static void Load(string url, onDownloadComplete callback, object userData)
		{
			GameObject host = new GameObject("AssetDownloadModule");
			DontDestroyOnLoad(host);
			AssetDownloadModule module = host.AddComponent<AssetDownloadModule>();
			module.m_url = url;
			module.m_onDownloadComplete = callback;
			module.m_userData = userData;
			module.StartCoroutine(module.download());
		}

		private IEnumerator download()
		{
			WWW www = new WWW(m_url);
			yield return www;
			// A failed download is logged and the callback is not made, so the bundle stays unloaded.
			if (www.error != null)
			{
				Engine.Logger.Crash("Asset bundle " + m_url + " failed: " + www.error);
			}
			else
			{
				m_onDownloadComplete(www.assetBundle, m_userData);
			}
			Destroy(gameObject);
		}
	}
}
