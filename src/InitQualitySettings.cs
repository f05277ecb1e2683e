/*
 * Picks a Unity quality level by name. SetMemoryThreshold chooses a "Low" or "High" prefix from
 * device memory, and Perform applies the template quality profile, appends "AA" when anti-aliasing
 * is on or no profile exists, and selects the matching level before starting audio and options.
 */
using UnityEngine;
using System;
using settings;
using utils;
using Engine.audio;
using global;

public class InitQualitySettings : utils.BatchJob {
	
	public static int AudioChannels = 12;
	public static bool UseDynamicDecals = true;
	public static bool UseStaticDecals = true;
	public static bool UseHighDetailShaders = true;
	public static bool UseOrbHighDetail = true;
	public static bool UseHighMemoryTextures = true;
	public static bool UseHighMemoryRenderTextures = true;
	public static bool UseHighDetailSelection = true;
	public static bool UseAlternateLOS = false;

	private static int m_memoryThreshold = 1024;
	private static string m_qualityLevelString = string.Empty;

	public InitQualitySettings () : base () {
		AddDependency (typeof(InitTemplates));
	}
	
	public override void Perform() {
		UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep; //always awake

		settings.QualitySettings.Profile profile = settings.QualitySettings.GetProfile();

		if (profile != null) {
			profile.Set();

			//Set level string.
			m_qualityLevelString += (profile.UseAntiAliasing) ? "AA" : String.Empty;

		} else {
			m_qualityLevelString += "AA";
		}

		AudioManager.Init ();

		// The name must exactly match an entry in QualitySettings.names; for example, a 1024
		// threshold on a 2048 MB device with anti-aliasing gives "HighAA".
		UnityEngine.QualitySettings.SetQualityLevel (Array.IndexOf (UnityEngine.QualitySettings.names, m_qualityLevelString));
		Options.Init ();

		OnComplete ();
	}

	/// <summary>
	/// Only this method sets the prefix, so it must run before Perform; without it the name is just
	/// "AA" or empty.
	/// </summary>
	public static void SetMemoryThreshold (int memoryThreshold) {
		m_memoryThreshold = memoryThreshold;
		m_qualityLevelString = (m_memoryThreshold > UnityEngine.SystemInfo.systemMemorySize) ? "Low" : "High";
	}
}
