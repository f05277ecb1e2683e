using System.Collections.Generic;
using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// The hint markers of the HUD and the dynamic layer (the objects named "Hint" that point the
	/// player at the next thing to do). Screens, level-up windows, the end of a battle and
	/// tutorial steps hide them with show(false) and bring them back with show(true); while they
	/// are shown, a hint is active wherever its parent is. updateVisibility applies the state
	/// again after the layers were switched. The one instance lasts across scenes; Init and
	/// Dispose bracket a scene.
	/// </summary>
	public class Hints
	{
		private const string HINT_NAME = "Hint";

		private static Hints s_instance = new Hints();

		private bool m_show = true;

		public static Hints Instance
		{
			get { return s_instance; }
		}

		/// <summary>
		/// A scene starts with its hints shown.
		/// </summary>
		public static void Init()
		{
			s_instance.m_show = true;
		}

		/// <summary>
		/// At the end of a scene the hints are left hidden, until the next scene shows them.
		/// </summary>
		public static void Dispose()
		{
			s_instance.m_show = false;
		}

		public void show(bool show)
		{
			m_show = show;
			updateVisibility();
		}

		public void updateVisibility()
		{
			foreach (GameObject hint in findHints())
			{
				hint.SetActive(m_show);
			}
		}

		private List<GameObject> findHints()
		{
			List<Transform> found = new List<Transform>();
			if (NGUIUtils.HUD != null)
			{
				UnityUtils.getTransforms(NGUIUtils.HUD, HINT_NAME, found);
			}
			if (NGUIUtils.DynamicLayer != null)
			{
				UnityUtils.getTransforms(NGUIUtils.DynamicLayer, HINT_NAME, found);
			}
			List<GameObject> hints = new List<GameObject>();
			foreach (Transform t in found)
			{
				// getTransforms matches the start of the name; only the markers themselves count.
				if (t.name == HINT_NAME)
				{
					hints.Add(t.gameObject);
				}
			}
			return hints;
		}
	}
}
