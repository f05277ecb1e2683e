using System.Collections.Generic;
using UnityEngine;

namespace utils
{
	/// <summary>
	/// Shared textures by URL, loaded through ResourceLoader on first use.
	/// </summary>
	public class TextureCache
	{
		private static Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

		/// <summary>
		/// A texture from a bundle that has not arrived yet is null on this call and cached when it does.
		/// </summary>
		public static Texture getTexture(string url)
		{
			Texture texture;
			if (!m_textures.TryGetValue(url, out texture))
			{
				ResourceLoader.Load<Texture>(url, textureLoaded, url);
				m_textures.TryGetValue(url, out texture);
			}
			return texture;
		}

		/// <summary>
		/// Hands the texture of loadData.Url to loadData.onAssetLoaded, with loadData as its user
		/// data: at once when it is cached, else when it has loaded.
		/// </summary>
		public static void getTexture(ResourceLoader.LoadData<Texture> loadData)
		{
			Texture texture;
			if (m_textures.TryGetValue(loadData.Url, out texture))
			{
				loadData.onAssetLoaded(texture, loadData);
				return;
			}

			ResourceLoader.Load<Texture>(loadData.Url, loadDataTextureLoaded, loadData);
		}

		private static void textureLoaded(Texture texture, object userData)
		{
			if (texture == null)
			{
				Engine.Logger.Crash("Texture " + userData + " not found");
				return;
			}
			m_textures[(string)userData] = texture;
		}

		private static void loadDataTextureLoaded(Texture texture, object userData)
		{
			ResourceLoader.LoadData<Texture> loadData = (ResourceLoader.LoadData<Texture>)userData;
			textureLoaded(texture, loadData.Url);
			loadData.onAssetLoaded(texture, loadData);
		}
	}
}
