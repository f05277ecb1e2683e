using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Platform;

namespace loading
{
	/// <summary>
	/// Loads a scene in the background with Application.LoadLevelAsync and tells its root
	/// behaviour when it may start. The scene's root behaviour invokes OnSceneCreated when it
	/// starts; once the load operation is done, OnLoadComplete fires on the next frame, after
	/// every object of the scene has started, and the root behaviour ends the load with
	/// loadComplete. A scene that was loaded some other way takes the same path, so
	/// OnLoadComplete always follows OnSceneCreated.
	/// </summary>
	public class AsyncSceneLoader : MonoBehaviour
	{
		public delegate void onEvent();

		/// <summary>
		/// Fires once the created scene may start: its root behaviour listens to it.
		/// </summary>
		public static onEvent OnLoadComplete;

		/// <summary>
		/// Invoked by the loaded scene's root behaviour when it starts.
		/// </summary>
		public static onEvent OnSceneCreated = sceneCreated;

		private static AsyncSceneLoader s_instance;
		private static AsyncOperation s_operation;
		private static string s_sceneName;
		private static float s_startTime;
		private static bool s_loading;

		/// <summary>
		/// Starts loading the named scene; the previous scene goes when it is built.
		/// </summary>
		public static AsyncOperation load(string sceneName)
		{
			s_sceneName = sceneName;
			s_startTime = Time.realtimeSinceStartup;
			s_loading = true;

			Debug.Log("[AsyncSceneLoader] loading " + sceneName);
			s_operation = Application.LoadLevelAsync(sceneName);
			return s_operation;
		}

		private static void sceneCreated()
		{
			if (s_sceneName == null)
			{
				s_sceneName = Application.loadedLevelName;
			}
			getInstance().StartCoroutine(getInstance().waitForScene());
		}

		/// <summary>
		/// Ends the load that the scene's root behaviour saw complete, and records how long the
		/// player waited for it.
		/// </summary>
		public static void loadComplete(int userId)
		{
			int seconds = s_loading ? (int)(Time.realtimeSinceStartup - s_startTime) : 0;

			Dictionary<string, object> payload = new Dictionary<string, object> {
				{ "scene", s_sceneName },
				{ "seconds", seconds },
				{ "uid", userId }
			};
			FlareTracking.track_event("scene_load_complete", payload, false);

			s_operation = null;
			s_loading = false;
		}

		private static AsyncSceneLoader getInstance()
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject("AsyncSceneLoader");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<AsyncSceneLoader>();
			}
			return s_instance;
		}

		/// <summary>
		/// Waits for the scene operation, if any, and one frame more, then fires OnLoadComplete.
		/// </summary>
		private IEnumerator waitForScene()
		{
			while (s_operation != null && !s_operation.isDone)
			{
				yield return null;
			}
			yield return null;

			if (OnLoadComplete != null)
			{
				OnLoadComplete();
			}
		}

		void OnDestroy()
		{
			if (s_instance == this)
			{
				s_instance = null;
			}
		}
	}
}
