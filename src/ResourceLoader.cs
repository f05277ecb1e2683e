using UnityEngine;
using assets;

/// <summary>
/// Loads assets by URL: "bundle:name" from the asset bundle of that key, any other URL from Resources.
/// </summary>
public static partial class ResourceLoader
{
	public delegate void OnAssetLoaded<T>(T asset, object userData);

	public static void Load<T>(string url, OnAssetLoaded<T> onAssetLoaded, object userData) where T : Object
	{
		int colon = url.IndexOf(':');
		if (colon > 0)
		{
			// A bundle not downloaded yet is fetched first; the callback runs when it arrives.
			AssetBundles.Instance.getObject<T>(url.Substring(0, colon), url.Substring(colon + 1), onAssetLoaded, userData);
		}
		else
		{
			onAssetLoaded(Resources.Load<T>(url), userData);
		}
	}
}
