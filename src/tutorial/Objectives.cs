using System.Collections.Generic;
using UnityEngine;

namespace tutorial
{
	/// <summary>
	/// The objective panels a tutorial sequence has put on screen. They go when the sequence's
	/// executer goes (Dispose), and when the tutorial restarts, to be shown again as it replays.
	/// </summary>
	public static class Objectives
	{
		private static List<GameObject> s_shown = new List<GameObject>();

		/// <summary>
		/// Registers an objective panel shown by a tutorial step.
		/// </summary>
		public static void Add(GameObject objective)
		{
			if (objective != null && !s_shown.Contains(objective))
			{
				s_shown.Add(objective);
			}
		}

		public static void Dispose()
		{
			foreach (GameObject objective in s_shown)
			{
				if (objective != null)
				{
					Object.Destroy(objective);
				}
			}
			s_shown.Clear();
		}

		public static void Restart()
		{
			Dispose();
		}
	}
}
