using System.Collections.Generic;
using UnityEngine;

namespace utils
{
	/// <summary>
	/// Shared materials by URL, loaded through ResourceLoader on first use.
	/// </summary>
	public class MaterialCache
	{
		private static Dictionary<string, Material> m_materials = new Dictionary<string, Material>();
		private static Dictionary<string, string> m_shaderReplacements = new Dictionary<string, string>();

		/// <summary>
		/// The material at materialUrl is to draw with the shader at shaderUrl once it loads.
		/// </summary>
		public static void RegisterShaderReplacement(string materialUrl, string shaderUrl)
		{
			m_shaderReplacements[materialUrl] = shaderUrl;
		}

		/// <summary>
		/// A material from a bundle that has not arrived yet is null on this call and cached when it does.
		/// </summary>
		public static Material getMaterial(string url)
		{
			Material material;
			if (!m_materials.TryGetValue(url, out material))
			{
				ResourceLoader.Load<Material>(url, materialLoaded, url);
				m_materials.TryGetValue(url, out material);
			}
			return material;
		}

		/// <summary>
		/// The material at the request's URL, handed to its callback (with the request as the user
		/// data) at once when it is cached, else when it loads.
		/// </summary>
		public static void getMaterial(ResourceLoader.LoadData<Material> loadData)
		{
			Material material;
			if (m_materials.TryGetValue(loadData.Url, out material))
			{
				loadData.onAssetLoaded(material, loadData);
				return;
			}
			ResourceLoader.Load<Material>(loadData.Url, (loaded, url) =>
			{
				materialLoaded(loaded, url);
				if (loaded != null)
				{
					loadData.onAssetLoaded(loaded, loadData);
				}
			}, loadData.Url);
		}

		private static void materialLoaded(Material material, object userData)
		{
			if (material == null)
			{
				Engine.Logger.Crash("Material " + userData + " not found");
				return;
			}
			m_materials[(string)userData] = material;

			string shaderUrl;
			if (m_shaderReplacements.TryGetValue((string)userData, out shaderUrl))
			{
				ResourceLoader.Load<Shader>(shaderUrl, shaderLoaded, material);
			}
		}

		private static void shaderLoaded(Shader shader, object material)
		{
			if (shader != null)
			{
				((Material)material).shader = shader;
			}
		}
	}
}
