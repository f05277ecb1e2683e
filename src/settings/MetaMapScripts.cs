/*
 * Loads named script templates from the "metaMapScripts" config section and later turns them into
 * script objects. Init must run first, because createScript reads the static Templates table that
 * Init fills. createScript resolves a template's "Class" value to a type in the metaMap namespace,
 * creates it by reflection and calls init with the caller's original data.
 */
using System;
using System.Collections.Generic;
using metaMap;
using Engine;

namespace settings {
    public class MetaMapScripts : SettingsReader {

        /// <summary>
        /// Keyed by the config entry key. Init builds a fresh table each time it runs, replacing
        /// any earlier one.
        /// </summary>
        public static Dictionary<string, MetaMapScripts> Templates;

        public string Id;
        public Dictionary<string, object> Data;

        public static void Init(Dictionary<string, object> config) {
            if (!config.ContainsKey("metaMapScripts")) {
                Logger.Crash("config does not contain metaMapScripts data");
            }
            Templates = new Dictionary<string, MetaMapScripts>();

            var dict = (Dictionary<string, object>)config["metaMapScripts"];
            foreach (var kvp in dict) {
                var item = new MetaMapScripts();
                item.Id = kvp.Key;
                item.Data = (Dictionary<string, object>)kvp.Value;
                Templates[item.Id] = item;
            }
        }

        /// <summary>
        /// Returns null when "sc" is absent or names no template. The resolved type needs a public
        /// parameterless constructor for Activator.CreateInstance to build it.
        /// </summary>
        public static MetaMapScript createScript(Dictionary<string, object> data) {
            var sc = getPossibleString(data, "sc");
            if (sc != null && Templates.ContainsKey(sc)) {
                var scInfo = Templates[sc];
                var scriptName = getPossibleString(scInfo.Data, "Class");
                var t = Type.GetType("metaMap." + scriptName);
                if (t != null) {
                    var script = (MetaMapScript)Activator.CreateInstance(t);
                    if (script != null) {
                        script.init(data);
                        return script;
                    }
                    else {
                        Logger.Crash("Unable to create script " + scriptName);
                    }
                } 
                else {
                    Logger.Crash("Unable to find script type " + scriptName);
                }
            }

            return null;
        }
    }
}
