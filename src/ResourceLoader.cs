using UnityEngine;
using assets;

/// <summary>
/// Loads assets by URL: "bundle:name" from the asset bundle of that key, any other URL from Resources.
/// </summary>
public static partial class ResourceLoader
{
	public delegate void OnAssetLoaded<T>(T asset, object userData);

	/// <summary>
	/// The asset at once: from Resources, or from a bundle that is already in; null for a bundle
	/// not downloaded yet (it is fetched, and the asset is there on a later call).
	/// </summary>
	public static T Load<T>(string url) where T : Object
	{
		T result = null;
		Load<T>(url, delegate(T asset, object userData) { result = asset; }, null);
		return result;
	}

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
