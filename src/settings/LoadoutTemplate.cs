/*
 * Loads the loadout entries from the config's "loadout" section into a static list. Each entry
 * names a mech and a type, the parts to hide, and the color used for hiding. Each Init call
 * replaces the whole list. A static material cache keyed by string is shared by all entries and
 * emptied by ClearCache.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace settings
{
    public class LoadoutTemplate : SettingsReader
    {
        public static List<LoadoutTemplate> Templates = null;
        private static Dictionary<string, Material> m_existingMaterials = new Dictionary<string, Material>();

        public static void Init(Dictionary<string, object> config)
        {
            if (config.ContainsKey("loadout") == false)
            {
                // Thrown before Templates is reassigned, so a list from an earlier Init stays in
                // place.
                throw new Exception("config does not contain loadout data");
            }

            Templates = new List<LoadoutTemplate>(32);

            // The casts throw if "loadout" is not a list or if any item is not a string-keyed
            // dictionary.
            List<object> loadoutConfig = (List<object>)config["loadout"];
            foreach (object v in loadoutConfig)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)v;

                LoadoutTemplate lt = new LoadoutTemplate();
                lt.Mech = getPossibleString(data, "Mech");
                lt.Type = getPossibleString(data, "Type");
                lt.Hide = getPossibleStringArray(data, "Hide");
                lt.HideColor = getPossibleColor(data, "HideColor");
                Templates.Add(lt);
            }
        }

        public static void ClearCache()
        {
            m_existingMaterials.Clear();
        }

        public static void applyLoadout(GameObject obj, string mech, string type)
        {
        }

        public string[] Hide = null;
        public string Mech = null;
        public string Type = null;
        /// <summary>
        /// Starts as all-zero components; Init overwrites it with whatever getPossibleColor returns
        /// for "HideColor".
        /// </summary>
        public Color HideColor = new Color();
    }
}
