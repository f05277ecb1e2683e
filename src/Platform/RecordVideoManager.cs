using System;
using UnityEngine;
using Engine;

namespace Platform
{
	/// <summary>
	/// The device's video recorder for replays of fights: Google Play Games' recorder on Android,
	/// none elsewhere. A device whose player activity lacks the recording helper (its Java calls
	/// fail) has none either; then isAvailable is false and nothing records.
	/// </summary>
	public class RecordVideoManager
	{
		private static IRecordVideoPlugin s_plugin = new NoVideoRecord();

		internal static IRecordVideoPlugin Plugin
		{
			get { return s_plugin; }
		}

		public static void init()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				try
				{
					s_plugin = new GooglePlayGamesVideoRecord();
				}
				catch (Exception e)
				{
					Logger.Crash("RecordVideoManager: no video recording, " + e.Message);
					s_plugin = new NoVideoRecord();
				}
			}
			else
			{
				s_plugin = new NoVideoRecord();
			}
		}

		/// <summary>
		/// A device without a video recorder.
		/// </summary>
		private class NoVideoRecord : IRecordVideoPlugin
		{
			public bool isAvailable()
			{
				return false;
			}

			public bool isRecording()
			{
				return false;
			}

			public bool canToggleMicrophone()
			{
				return false;
			}

			public bool shouldLaunchImmediately()
			{
				return false;
			}

			public void startRecording(bool microphone = true)
			{
				Engine.Logger.Crash("RecordVideoManager: startRecording without a video recorder");
			}

			public void stopRecording()
			{
			}
		}
	}
}
