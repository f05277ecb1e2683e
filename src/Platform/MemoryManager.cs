using System;
using UnityEngine;

namespace Platform
{
	/// <summary>
	/// Frees memory when screens and scenes close: the assets that nothing holds any more are
	/// unloaded and the managed heap is collected. Used tells the memory in use, for tracking.
	/// </summary>
	public class MemoryManager
	{
		private static long s_startUsed;

		/// <summary>
		/// Bytes of managed memory in use.
		/// </summary>
		public static long Used
		{
			get { return GC.GetTotalMemory(false); }
		}

		public static void init()
		{
			s_startUsed = Used;
			Debug.Log("[MemoryManager] " + (s_startUsed / 1024 / 1024) + " MB in use at start");
		}

		/// <summary>
		/// After a screen (store, mech bay) closes: its textures and prefabs go.
		/// </summary>
		public static void ReleaseScreenAssets()
		{
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// After a scene closes: its assets go and the heap is collected.
		/// </summary>
		public static void ReleaseSceneAssets()
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
	}
}
