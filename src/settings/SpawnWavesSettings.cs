/*
 * Reads the required "spawnWaves" config section into a static table of wave settings keyed by
 * name. Each field keeps its initializer value unless the node has that key. The exceptions are
 * StartingSize and SizeIncreasePerWave, which read as 0 when absent, and Unit, which must be
 * present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Engine;

namespace settings
{
    public class SpawnWavesSettings : SettingsReader
    {
        /// <summary>
        /// Shared static table; repeated Init calls overwrite matching keys and keep the rest.
        /// </summary>
        public static Dictionary<string, SpawnWavesSettings> Templates = new Dictionary<string, SpawnWavesSettings>(12);
        public string Unit;
        public string Behavior = "None";
        public int StartingSize;
        public int MaxSize = int.MaxValue;
        public int MaxWaves = int.MaxValue;
        public float SizeIncreasePerWave;
        public float PostDelay = 4.0f;
        public float Spacing = 2.0f;
        public float Distance = 4.0f;
        public bool Formation;
        public float SpawnFrequency = 0.3f;
        public bool WaitForDead = true;
        
        public static void Init(Dictionary<string, object> config)
        {
            if (!config.ContainsKey("spawnWaves"))
                Logger.Crash("config does not contain spawn data");

            var json = (Dictionary<string, object>)config["spawnWaves"];

            foreach (var obj in json)
            {
                var pair = (KeyValuePair<string, object>)obj;
                var node = (Dictionary<string, object>)pair.Value;
                var template = new SpawnWavesSettings();
                template.StartingSize = getPossibleInt(node, "StartingSize");
                template.SizeIncreasePerWave = getPossibleFloat(node, "SizeIncreasePerWave");
                // Optional keys are checked explicitly, so an absent key keeps the non-zero
                // initializer default, such as PostDelay 4 or WaitForDead true, instead of the 0
                // or false that the getPossible helpers return.
                if (node.ContainsKey("MaxSize"))
                    template.MaxSize = int.Parse(node["MaxSize"].ToString());
                if (node.ContainsKey("Formation"))
                    template.Formation = bool.Parse(node["Formation"].ToString());
                if (node.ContainsKey("PostDelay"))
                    template.PostDelay = Convert.ToSingle(node["PostDelay"], CultureInfo.InvariantCulture);
                if (node.ContainsKey("SpawnFrequency"))
                    template.SpawnFrequency = Convert.ToSingle(node["SpawnFrequency"], CultureInfo.InvariantCulture);
                if (node.ContainsKey("MaxWaves"))
                    template.MaxWaves = int.Parse(node["MaxWaves"].ToString());
                if (node.ContainsKey("Spacing"))
                    template.Spacing = Convert.ToSingle(node["Spacing"], CultureInfo.InvariantCulture);
                if (node.ContainsKey("Distance"))
                    template.Distance = Convert.ToSingle(node["Distance"], CultureInfo.InvariantCulture);
                if (node.ContainsKey("Behavior"))
                    template.Behavior = node["Behavior"].ToString();
                if (node.ContainsKey("WaitForDead"))
                    template.WaitForDead = getPossibleBool(node, "WaitForDead");

                // Unit is read without a presence check, so a node without it throws
                // KeyNotFoundException, and the loop stops before that template is stored.
                template.Unit = node["Unit"].ToString();
                Templates[pair.Key] = template;
            }

        }
    }
}
