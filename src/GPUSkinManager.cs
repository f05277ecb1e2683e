using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The GPU skinning data kept on disk under the cache folder.
/// </summary>
public class GPUSkinManager
{
	// The skins drawn this frame, by the template whose baked data they use.
	private static Dictionary<string, List<GPUSkin>> s_skins = new Dictionary<string, List<GPUSkin>>();

	private static string CACHE_PATH
	{
		get { return Path.Combine(Application.temporaryCachePath, "GPUSkin"); }
	}

	/// <summary>
	/// Readies the cache folder that the skins' baked animation data is kept in, as a scene with
	/// skinned units starts.
	/// </summary>
	public static void Initialize()
	{
		Directory.CreateDirectory(CACHE_PATH);
		s_skins.Clear();
	}

	/// <summary>
	/// After the frame's animations: the skins to draw this frame are taken again. A copy made
	/// for display has its skin turned off and is left out, as is a skin that names no template yet.
	/// </summary>
	public static void LateUpdate()
	{
		foreach (List<GPUSkin> skins in s_skins.Values)
		{
			skins.Clear();
		}
		foreach (Object found in Object.FindObjectsOfType(typeof(GPUSkin)))
		{
			GPUSkin skin = (GPUSkin)found;
			if (!skin.Active || string.IsNullOrEmpty(skin.TemplateName))
			{
				continue;
			}
			List<GPUSkin> skins;
			if (!s_skins.TryGetValue(skin.TemplateName, out skins))
			{
				skins = new List<GPUSkin>();
				s_skins[skin.TemplateName] = skins;
			}
			skins.Add(skin);
		}
	}

	/// <summary>
	/// The active skins of a template in this frame.
	/// </summary>
	public static List<GPUSkin> getSkins(string templateName)
	{
		List<GPUSkin> skins;
		return s_skins.TryGetValue(templateName, out skins) ? skins : new List<GPUSkin>();
	}

	public static void CleanCache()
	{
		if (Directory.Exists(CACHE_PATH)) {
			Directory.Delete(CACHE_PATH, true);
		}
	}
}
