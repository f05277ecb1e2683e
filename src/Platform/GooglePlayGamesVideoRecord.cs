using UnityEngine;
using Engine;
using utils;
using System;


namespace Platform
{
	/// <summary>
	/// Android implementation of IRecordVideoPlugin that forwards to a native helper and the
	/// current Unity activity; every query reports false while _plugin is null.
	/// </summary>
	class GooglePlayGamesVideoRecord : IRecordVideoPlugin
	{
		/// <summary>
		/// Stays null when the device SDK is too old or the native helper failed to load, and
		/// isAvailable and isRecording treat that as unavailable.
		/// </summary>
		private AndroidJavaObject _plugin = null;

		public GooglePlayGamesVideoRecord()
		{
			// Check the android sdk version - if its less then L, then we don't even try
			if (!hasMinVideoRecordingAndroidSDK())
				return;


			using (AndroidJavaClass playGameServiceClass = new AndroidJavaClass("com.prime31.PlayGameServicesPlugin"))
			{
				// Create out play game service instance
				AndroidJavaObject playGameServicePlugin = playGameServiceClass.CallStatic<AndroidJavaObject>("instance");

				// The helper class may be absent from the build, so a lookup failure is caught
				// here rather than left to break construction.
				try
				{
					using (AndroidJavaClass unityPluginClass = new AndroidJavaClass("com.gallavangames.androidextensions.AndroidVideoHelper"))
					{
						_plugin = unityPluginClass.CallStatic<AndroidJavaObject>("instance");
						// The helper is handed the Play Game Services plugin instance before it is
						// used; recording calls go through that link.
						_plugin.Call("setPlayGamesServicePlugin", playGameServicePlugin);
					}
				}
				catch (Exception e)
				{
					// ensure if the native sdk is not installed we bail
					_plugin = null;					
					Logger.Crash("GooglePlayGamesVideoRecord Exception=" + e.Message);
				}
			}
		}


		/// <summary>
		/// Determines if the min android sdk version is there to support lollypop video recording
		/// </summary>
		/// <returns><c>true</c> if this instance has min video recording android SD; otherwise, <c>false</c>.</returns>
		private bool hasMinVideoRecordingAndroidSDK()
		{
			// The SDK check runs on the activity, so it fails if the Unity player has no current
			// activity yet.
			using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					return activity.Call<bool>("hasMinVideoRecordingAndroidSDK");                        
				}
			}
		}

		/// <summary>
		/// Determines whether this instance is available.
		/// </summary>
		/// <returns><c>true</c> if this instance is available; otherwise, <c>false</c>.</returns>
		public bool isAvailable()
		{
			// Short-circuits so the native call is never made on a null plugin.
			return _plugin != null && _plugin.Call<bool>("isAndroidVideoRecordingAvailable");
		}


		/// <summary>
		/// Returns true if recording is in progress
		/// </summary>
		/// <returns></returns>
		public bool isRecording()
		{
			return _plugin != null && _plugin.Call<bool>("isRecording");
		}

		/// <summary>
		/// Always false.  Android doesn't have a pause / resume button.
		/// </summary>
		/// <returns></returns>
		public bool canToggleMicrophone()
		{
			return false;
		}

		/// <summary>
		/// Always true.
		/// </summary>
		/// <returns></returns>
		public bool shouldLaunchImmediately()
		{
			return true;
		}

		/// <summary>
		/// Starts screen and audio recording.  Android wont actually start recording until the user press ok button when prompted.
		/// The microphone parameter is not honored, built-in game audio recording is always at the highest priority in android
		/// so microphone volume is ignored.  Its best to mute the game audio while recording instead.
		/// </summary>
		/// <param name="microphone">If set to <c>true</c> will record microphone input either way..</param>
		public void startRecording(bool microphone = true)
	    {
			// Goes to the activity directly and does not check _plugin, so callers should check
			// isAvailable first; the microphone argument is not used.
			using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					activity.Call("startVideoRecording");
				}
			}
		}

		// This method should ignored on android, use the native android record button for control
		public void stopRecording()
		{

		}
	}
}
