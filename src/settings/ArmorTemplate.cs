/*
 * Reads named armor templates from the config's "armor" section and answers how much of an
 * attacker's damage gets through a given armor. Each template holds an ordered list of entries,
 * and each entry has a multiplier and the attacker templates it applies to.
 */
using System;
using System.Collections.Generic;
using Engine;

namespace settings {

	public class ArmorTemplate : SettingsReader {

		public class Armor {
			public String[] Templates;
			public float Multiplier;
		}

		public Armor[] Armors;

		public string Locale;

		public static Dictionary<string, ArmorTemplate> Templates;
		
		public static void Init(Dictionary<string, object> config) {
			if (!config.ContainsKey("armor")) {
				Logger.Crash("config does not contain armor data");
			}

			Templates = new Dictionary<string, ArmorTemplate>();

			var armors = (Dictionary<string, object>)config["armor"];

			foreach (var item in armors) {
				var armor = (Dictionary<string, object>)item.Value;
				var list = (List<object>)armor["list"];
				var at = new ArmorTemplate();
				at.Locale = getPossibleString(armor, "Locale");
				at.Armors = new Armor[list.Count];
				int i = 0;
				foreach (var data in list) {
					var obj = (Dictionary<string, object>)data;
					var a = new Armor();
					a.Multiplier = getPossibleFloat(obj, "Multiplier");
					a.Templates = getPossibleStringArray(obj, "Templates");
					at.Armors[i++] = a;
				}
				Templates[item.Key] = at;
			}
		}
		
		private Armor getArmor(string attacker) {
			attacker = UpgradeMatrix.getRoot(attacker);
			foreach (Armor armor in Armors) {
				// The first matching entry wins; an entry with no Templates matches any attacker,
				// so entries after it are never reached.
				if (armor.Templates == null || Array.IndexOf(armor.Templates, attacker) >= 0) {
					return armor;
				}
			}
			return null;
		}

		public float displayValue() {
			// Starting at 0 means multipliers 0.5 and 0.8 give 1 - 0.8 = 0.2, and an empty list
			// gives 1.
			float max = 0.0f;
			foreach (Armor armor in Armors) {
				max = UnityEngine.Mathf.Max(max, armor.Multiplier);
			}
			return 1.0f - max;
		}
		
		public static float getDamageMultiplier(string armorName, string attacker) {
			// An unknown armor name throws KeyNotFoundException from the dictionary indexer.
			ArmorTemplate at = Templates[armorName];
			return at.getDamageMultiplier(attacker);
		}
		
		public float getDamageMultiplier(string attacker) {
			Armor armor = getArmor(attacker);
			if (armor != null) {
				return armor.Multiplier;
			}
			// When no entry matches, the attacker deals full damage.
			return 1;
		}
	}
}
