using UnityEngine;

namespace utils
{
	public partial class MaterialCache
	{
		/// <summary>
		/// Hands the material of loadData.Url to loadData.onAssetLoaded, with the load data as its
		/// user data, once it is there (at once when it is cached).
		/// </summary>
		public static void getMaterial(ResourceLoader.LoadData<Material> loadData)
		{
			Material material;
			if (m_materials.TryGetValue(loadData.Url, out material))
			{
				loadData.onAssetLoaded(material, loadData);
				return;
			}
			ResourceLoader.Load<Material>(loadData.Url, delegate(Material loaded, object userData)
			{
				materialLoaded(loaded, loadData.Url);
				loadData.onAssetLoaded(loaded, loadData);
			}, loadData);
		}
	}
}
