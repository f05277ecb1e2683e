using UnityEngine;

public static partial class ResourceLoader
{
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
}
