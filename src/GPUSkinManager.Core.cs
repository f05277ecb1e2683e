using System.Collections.Generic;
using UnityEngine;

public partial class GPUSkinManager
{
	// The skins drawn this frame, by the template whose baked data they use.
	private static Dictionary<string, List<GPUSkin>> s_skins = new Dictionary<string, List<GPUSkin>>();

	/// <summary>
	/// The active skins of a template in this frame.
	/// </summary>
	public static List<GPUSkin> getSkins(string templateName)
	{
		List<GPUSkin> skins;
		return s_skins.TryGetValue(templateName, out skins) ? skins : new List<GPUSkin>();
	}

	static partial void initializeSkins()
	{
		s_skins.Clear();
	}

	/// <summary>
	/// A copy made for display has its skin turned off and is left out, as is a skin that names
	/// no template yet.
	/// </summary>
	static partial void updateSkins()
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
}
