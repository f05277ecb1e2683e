/*
 * Loads device quality profiles from the optional "qualitySettings" section and picks one for the
 * running device by matching its model string against each profile's Name under that profile's
 * comparison mode. A chosen profile's Set copies its flags and audio channel count into
 * InitQualitySettings, and Init passes the section's MemoryThreshold there as well.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using utils;


namespace settings {
	public class QualitySettings : SettingsReader {
		public enum CompareType {
			Prefix,
			Exact,
			Contain,
			NotContain,
			RegEx
		}

		public class Profile {
			public string Name;
			public CompareType Compare;
			public bool UseAntiAliasing = true;

			int m_audioChannels;
			bool m_useDynamicDecals;
			bool m_useStaticDecals;
			bool m_useHighDetailShaders;
			bool m_useOrbHighDetail;
			bool m_useHighDetailSelection;
			bool m_useHighMemoryRenderTextures;
			bool m_useAlternateLOS;

			/// <summary>
			/// CompareType must name a CompareType member exactly; Enum.Parse throws for a missing
			/// or unknown value. AudioChannels defaults to 12 when absent.
			/// </summary>
			public Profile(Dictionary<string, object> profileRaw) {
				Name = getPossibleString(profileRaw, "Name");
				string compare = getPossibleString(profileRaw, "CompareType");
				Compare = (CompareType)Enum.Parse(typeof(CompareType), compare);
				m_audioChannels = getPossibleInt(profileRaw, "AudioChannels", 12);
				m_useStaticDecals = getPossibleBool(profileRaw, "StaticDecals");
				m_useDynamicDecals = getPossibleBool(profileRaw, "DynamicDecals");
				m_useHighDetailShaders = getPossibleBool(profileRaw, "UseHighDetailShaders");
				m_useHighMemoryRenderTextures = getPossibleBool(profileRaw, "UseHighMemoryRenderTextures");
				m_useOrbHighDetail = getPossibleBool(profileRaw, "OrbHighDetail");
				m_useHighDetailSelection = getPossibleBool(profileRaw, "UseHighDetailSelection");
				m_useAlternateLOS = getPossibleBool(profileRaw, "UseAlternateLOS");
				UseAntiAliasing = getPossibleBool(profileRaw, "AntiAliasing");
			}

			/// <summary>
			/// Applies this profile by overwriting the static InitQualitySettings fields, so the
			/// last profile set wins.
			/// </summary>
			public void Set() {
				InitQualitySettings.UseDynamicDecals = m_useDynamicDecals;
				InitQualitySettings.UseStaticDecals = m_useStaticDecals;
				InitQualitySettings.UseHighDetailShaders = m_useHighDetailShaders;
				InitQualitySettings.UseHighDetailSelection = m_useHighDetailSelection;
				InitQualitySettings.UseOrbHighDetail = m_useOrbHighDetail;
				InitQualitySettings.UseAlternateLOS = m_useAlternateLOS;
				InitQualitySettings.UseHighMemoryRenderTextures = m_useHighMemoryRenderTextures;
				InitQualitySettings.AudioChannels = m_audioChannels;
			}

			/// <summary>
			/// Name serves as the pattern: a prefix, an exact model, a substring, a substring that
			/// must be absent, or a regular expression. Example: Name "iPad" with Prefix matches
			/// "iPad7,3", but with Exact it does not.
			/// </summary>
			public bool IsMatched(string deviceString) {
				switch (Compare) {
					case CompareType.Prefix:
						if (deviceString.StartsWith(Name)) {
							return true;
						}
						break;
					case CompareType.Exact:
						if (deviceString == Name) {
							return true;
						}
						break;
					case CompareType.Contain:
						if (deviceString.Contains(Name)) {
							return true;
						}
						break;
					case CompareType.NotContain:
						if (!deviceString.Contains(Name)) {
							return true;
						}
						break;
					case CompareType.RegEx:
						if (Regex.IsMatch(deviceString, Name)) {
							return true;
						}
						break;
				}
				return false;
			}
		}

		public static Dictionary<string, Profile> Profiles;

		/// <summary>
		/// Profiles is rebuilt on every call; without the section it stays empty and GetProfile
		/// returns null. Entries without a Name are skipped, and a repeated Name makes
		/// Dictionary.Add throw.
		/// </summary>
		public static void Init(Dictionary<string, object> config) {
			Profiles = new Dictionary<string, Profile>();

			if (config.ContainsKey("qualitySettings")) {
				Dictionary<string, object> qualitySettings = (Dictionary<string, object>)config["qualitySettings"];

				InitQualitySettings.SetMemoryThreshold(getPossibleInt(qualitySettings, "MemoryThreshold"));

				List<object> profilesRaw = qualitySettings["Profiles"] as List<object>;
				foreach (object foundProfile in profilesRaw) {
					Dictionary<string, object> profileObj = foundProfile as Dictionary<string, object>;
					string name = getPossibleString(profileObj, "Name");
					if (name != null) {
						Profiles.Add(name, new Profile(profileObj));
					}
				}
			}
		}

		/// <summary>
		/// Returns the first matching profile in the dictionary's enumeration order, so overlapping
		/// patterns, such as a NotContain profile, can win over more specific ones.
		/// </summary>
		public static Profile GetProfile() {
			string model = UnityEngine.SystemInfo.deviceModel;
			foreach (Profile profile in Profiles.Values) {
				if(profile.IsMatched(model)) {
					return profile;
				}
			}
			return null;
		}
	}
}
