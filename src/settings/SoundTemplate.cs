/*
 * Reads the required "sounds" config section into a static table of SoundTemplate entries keyed by
 * sound name, filling in defaults for missing fields.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;
using Engine;

namespace settings
{
    public class SoundTemplate : SettingsReader
    {
        /// <summary>
        /// Shared static table that is never cleared, so a second Init overwrites entries with
        /// matching names and keeps the others.
        /// </summary>
        public static Dictionary<string, SoundTemplate> Templates = new Dictionary<string, SoundTemplate>(32);

        public string[] TemplateList; //accepts multiple templates
        public Vector2 Pitch; //defaults to vector2.zero
        public float Volume; //defaults to 1f
        public int Priority; // defaults to zero
        public int Max; //defaults to 3
        public bool Loop; //defaults to false
        /// <summary>
        /// False when the key is absent.
        /// </summary>
        public bool Drop;
        
        public static void Init(Dictionary<string, object> config)
        {
            
            if(!config.ContainsKey("sounds"))
                Logger.Crash("config does not contain sounds data");
 
            var json = (Dictionary<string, object>)config["sounds"];
          
            foreach(var obj in json)
            {
                var pair = (KeyValuePair<string, object>)obj;
                var node = (Dictionary<string, object>)pair.Value;
                var template = new SoundTemplate();
                // Templates may be a single string or a list, as getPossibleStringArray accepts
                // both.
                template.TemplateList = getPossibleStringArray(node, "Templates");
                template.Volume = getPossibleFloat(node, "Volume", 1.0f);
                template.Priority = getPossibleInt(node, "Priority");
                template.Max = getPossibleInt(node, "Max", 3);
                template.Loop = getPossibleBool(node, "Loop");
                template.Drop = getPossibleBool(node, "Drop");
                template.Pitch = SettingsReader.getPossibleVector2(node, "Pitch");
                Templates[pair.Key] = template;
            }
        }
    }
}
