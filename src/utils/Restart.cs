using UnityEngine;

namespace utils
{
	/// <summary>
	/// Restarts the game from its boot scene, as after a change of account or map: the open
	/// layers are closed, the UI and tutorial dispatchers drop their handlers, and the boot scene
	/// is loaded, which destroys the current scene and logs in again.
	/// </summary>
	public static class Restart
	{
		public const string BOOT_SCENE = "LoadingScene";

		public static void Perform()
		{
			Debug.Log("Restart: reloading " + BOOT_SCENE);
			if (Engine.LayerManager.Current != null)
			{
				Engine.LayerManager.Current.removeAll();
			}
			UI.UIDispatcher.Restart();
			world.tutorial.TutorialManager.Restart();
			Application.LoadLevel(BOOT_SCENE);
		}
	}
}
