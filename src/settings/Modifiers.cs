/*
 * Holds named multipliers parsed from config lists, each tagged as applying to abilities, weapons
 * or both. Instances built by parse can be merged with addValues, which multiplies values that
 * share a name. getModifier queries them and falls back to 1. getUIStats also gives each locale
 * key a slot from a small fixed range in the static ComponentStatIndices table, which all
 * instances share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace settings {
    public class Modifiers : SettingsReader {

        private Dictionary<string, Modifier> m_values;

        private class Modifier {
            public float Value;
            public string Locale;
            public Type Type;
            public Modifier() {            
            }

            public Modifier clone() {
                var ret = new Modifier();
                ret.Value = Value;
                ret.Locale = Locale;
                ret.Type = Type;
                return ret;
            }
        }

        public enum Type {
            All,
            Ability,
            Weapon
        }

        public Modifiers()
            : base() {
            m_values = new Dictionary<string, Modifier>();
        }

        /// <summary>
        /// Shared by all Modifiers instances and maps a locale key to a slot number. Only the
        /// values 26 to 29 are handed out, and getLocaleFromIndex does the reverse lookup by a
        /// linear scan.
        /// </summary>
        public static Dictionary<string, int> ComponentStatIndices = new Dictionary<string, int>();

        /// <summary>
        /// Returns null when name is missing. Otherwise each list entry may give a "Targets" array,
        /// a single "Target", or both, and all of them share the entry's "Modifier" and "Locale". A
        /// later entry with the same key overwrites an earlier one.
        /// </summary>
        public static Modifiers parse(Dictionary<string, object> data, string name) {
            if (data.ContainsKey(name)) {
                var ret = new Modifiers();
                var list = (List<object>)data[name];
                foreach (var i in list) {
                    var dict = (Dictionary<string, object>)i;
                    var target = getPossibleString(dict, "Target");
                    var modifier = getPossibleFloat(dict, "Modifier");

                    var targets = getPossibleStringArray(dict, "Targets");
                    if (targets != null) {
                        foreach (var t in targets) {
                            var m = new Modifier();
                            m.Value = modifier;
                            m.Locale = getPossibleString(dict, "Locale");
                            var a = getPossibleBool(dict, "Ability");
                            var w = getPossibleBool(dict, "Weapon");
                            // If both flags are true or both are false, the modifier applies to
                            // every type; if only one is set, that type is chosen.
                            if (a == w) {
                                m.Type = Type.All;
                            }
                            else {
                                if (a) {
                                    m.Type = Type.Ability;
                                }
                                else {
                                    m.Type = Type.Weapon;
                                }
                            }
                            ret.m_values[t] = m;
                        }
                    }
                    // Entries made from "Target" keep the default Type, which is All as the first
                    // enum member. A "Target" that repeats a name from "Targets" replaces that
                    // entry.
                    if (target != null) {
                        var m = new Modifier();
                        m.Value = modifier;
                        m.Locale = getPossibleString(dict, "Locale");
                        ret.m_values[target] = m;
                    }
                }
                return ret;

            }
            return null;
        }

        public bool valid(Type type) {
            foreach (var kvp in m_values) {
                if (kvp.Value.Type == Type.All || kvp.Value.Type == type) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only entries whose type matches or is All are taken. New names are cloned so that later
        /// multiplication does not change the objects held by mods. Existing names are multiplied,
        /// for example 1.1 merged with 1.2 gives 1.32.
        /// </summary>
        public void addValues(Modifiers mods, Type type) { 
            foreach(var kvp in mods.m_values) {
                if (kvp.Value.Type == Type.All || kvp.Value.Type == type) {
                    if (!m_values.ContainsKey(kvp.Key)) {
                        m_values[kvp.Key] = kvp.Value.clone();
                    }
                    else {
                        m_values[kvp.Key].Value *= kvp.Value.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the neutral multiplier 1 when the name is absent or its type does not match.
        /// </summary>
        public float getModifier(string name, Type type, bool useRoot) {
            if (useRoot) {
                name = UpgradeMatrix.getRoot(name);
            }
            if (m_values.ContainsKey(name)) {
                if (m_values[name].Type == Type.All || m_values[name].Type == type) {
                    return m_values[name].Value;
                }
            }
            return 1;
        }

        public void getUIStats(ComponentTemplate template, out Dictionary<string, float> values) {
            values = new Dictionary<string, float>(m_values.Count);
            foreach (var kvp in m_values) {
                if (kvp.Value.Locale == null) {
                    Logger.Bomb("Locale cannot be empty for Modifier in " + template.Id);
                }
                if (!ComponentStatIndices.ContainsKey(kvp.Value.Locale)) {
                    ComponentStatIndices[kvp.Value.Locale] = getNextIndex();
                }
                values[kvp.Value.Locale] = kvp.Value.Value;
            }
        }

        public static string getLocaleFromIndex(int index) {
            foreach(var kvp in ComponentStatIndices) {
                if (kvp.Value == index) {
                    return kvp.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the value of whichever entry the dictionary enumerates first, or 1 when there
        /// are no entries.
        /// </summary>
        public float displayValue() {
            foreach (var kvp in m_values) {
                return kvp.Value.Value;
            }

            return 1;
        }

        /// <summary>
        /// Returns the lowest unassigned slot from 26 to 29, so at most four distinct locales can
        /// be registered.
        /// </summary>
        private int getNextIndex() {
            for (int i = 26; i <= 29; ++i) {
                if (!isAssigned(i)) {
                    return i;
                }
            }

            Logger.Bomb("not enough component utils Anti indices");
            return -1;
        }

        private bool isAssigned(int c1) {
            foreach (var kvp in ComponentStatIndices) {
                if (kvp.Value == c1) {
                    return true;
                }
            }
            return false;
        }
    }
}
