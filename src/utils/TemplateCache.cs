using System.Collections.Generic;
using UnityEngine;

namespace utils
{
	/// <summary>
	/// Prefabs by URL ("bundle:name" or a Resources path), loaded through ResourceLoader on first
	/// use and kept for every later caller. The callers instantiate the prefab they get.
	/// </summary>
	public class TemplateCache
	{
		private static Dictionary<string, GameObject> m_templates = new Dictionary<string, GameObject>(64);

		/// <summary>
		/// A prefab from a bundle that has not arrived yet is null on this call and cached when it does.
		/// </summary>
		public static GameObject getTemplate(string url)
		{
			GameObject template;
			if (!m_templates.TryGetValue(url, out template))
			{
				ResourceLoader.Load<GameObject>(url, templateLoaded, url);
				m_templates.TryGetValue(url, out template);
			}
			return template;
		}

		/// <summary>
		/// Hands the prefab of loadData.Url to loadData.onAssetLoaded, with the load data as its
		/// user data, once it is there (at once when it is cached).
		/// </summary>
		public static void getTemplate(ResourceLoader.LoadData<GameObject> loadData)
		{
			GameObject template;
			if (m_templates.TryGetValue(loadData.Url, out template))
			{
				loadData.onAssetLoaded(template, loadData);
				return;
			}
			ResourceLoader.Load<GameObject>(loadData.Url, loadDataLoaded, loadData);
		}

		private static void templateLoaded(GameObject template, object userData)
		{
			if (template == null)
			{
				Engine.Logger.Crash("Template " + userData + " not found");
				return;
			}
			m_templates[(string)userData] = template;
		}

		private static void loadDataLoaded(GameObject template, object userData)
		{
			ResourceLoader.LoadData<GameObject> loadData = (ResourceLoader.LoadData<GameObject>)userData;
			if (template == null)
			{
				Engine.Logger.Crash("Template " + loadData.Url + " not found");
			}
			else
			{
				m_templates[loadData.Url] = template;
			}
			loadData.onAssetLoaded(template, loadData);
		}
	}
}
