using UnityEngine;

namespace @global
{
	/// <summary>
	/// The player's options on this device, kept in PlayerPrefs: the music and sound effect
	/// volumes, 0 to 1 (full by default).
	/// </summary>
	public static class Options
	{
		public const string MUSIC = "options_music";
		public const string SFX = "options_sfx";

		public static float MusicVolume = 1f;
		public static float SFXVolume = 1f;

		public static void Init()
		{
			MusicVolume = PlayerPrefs.GetFloat(MUSIC, 1f);
			SFXVolume = PlayerPrefs.GetFloat(SFX, 1f);
		}

		/// <summary>
		/// Sets the option of the key (MUSIC or SFX) and keeps it.
		/// </summary>
		public static void SetOption(string key, float value)
		{
			value = Mathf.Clamp01(value);

			if (key == MUSIC)
			{
				MusicVolume = value;
			}
			else if (key == SFX)
			{
				SFXVolume = value;
			}

			PlayerPrefs.SetFloat(key, value);
			PlayerPrefs.Save();
		}
	}
}
