using UnityEngine;
using assets;

/// <summary>
/// Loads assets by URL: "bundle:name" from the asset bundle of that key, any other URL from Resources.
/// </summary>
public static class ResourceLoader
{
	public delegate void OnAssetLoaded<T>(T asset, object userData);

	/// <summary>
	/// A load request that the asset caches take: the asset's URL, the callback given the asset
	/// once it is there (with this request as its user data), and the caller's own data.
	/// </summary>
	public class LoadData<T> where T : Object
	{
		public string Url;
		public object UserData;
		public OnAssetLoaded<T> onAssetLoaded;
	}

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
