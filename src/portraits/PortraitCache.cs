using System.Collections.Generic;
using UnityEngine;

using world;

namespace portraits
{
	/// <summary>
	/// The rigs' portraits, loaded once per rig template and kept: the combat selection, the
	/// reinforcement bar and the mech bay all show the same textures.
	/// </summary>
	public class PortraitCache
	{
		private const string PORTRAIT_FOLDER = "UI/Portraits/";

		private static Dictionary<string, Texture> s_portraits = new Dictionary<string, Texture>();

		/// <summary>
		/// The portrait of the rig's template (its Icon); with reload the cached one is dropped and
		/// loaded again.
		/// </summary>
		public static Texture GetPortrait(Mech mech, bool reload)
		{
			if (mech == null || mech.Template == null)
			{
				return null;
			}

			string key = mech.Template.Icon ?? mech.Template.Id;
			Texture portrait;
			if (!reload && s_portraits.TryGetValue(key, out portrait) && portrait != null)
			{
				return portrait;
			}

			portrait = Resources.Load<Texture2D>(PORTRAIT_FOLDER + key);
			s_portraits[key] = portrait;
			return portrait;
		}
	}
}
