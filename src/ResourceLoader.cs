using UnityEngine;
using assets;

/// <summary>
/// Loads assets by URL: "bundle:name" from the asset bundle of that key, any other URL from Resources.
/// </summary>
public static partial class ResourceLoader
{
	public delegate void OnAssetLoaded<T>(T asset, object userData);

	/// <summary>
	/// The asset at once; one from a bundle that has not arrived yet is null.
	/// </summary>
	public static T Load<T>(string url) where T : Object
	{
		T result = null;
		Load<T>(url, (asset, data) => result = asset);
		return result;
	}

	public static void Load<T>(string url, OnAssetLoaded<T> onAssetLoaded, object userData = null) where T : Object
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
