/*
 * Loads enemy definitions from the config's "enemies" section into a static map keyed by enemy id,
 * then resolves "Base" inheritance. Init reads each entry's fields and its weighted death list,
 * localizes the name and records any base id. Only after every entry exists does fillBases copy
 * each base into its derived template and register the pair with the upgrade matrix.
 * getSpecialDeath later draws one death by weight. Init must run before Templates is read.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using utils;

namespace settings
{
    public class EnemyTemplate : UnitTemplate
    {
        /// <summary>
        /// Init adds or overwrites entries by id and never clears this map, so entries from an
        /// earlier Init that are not redefined remain.
        /// </summary>
        public static Dictionary<string, EnemyTemplate> Templates = new Dictionary<string, EnemyTemplate>(12);

        public Death[] Deaths = null;
        public string Weapon = null;
        public int BaseHealth = 0;
        public float MaxSpeed = 0;
        public float Acceleration = 0;
        public float RotateSpeed = 0;
        public float UIOffset = 0.0f;
        public bool Hover = false;

        /// <summary>
        /// Maps a derived enemy id to its base id; it exists only during Init, and fillBases sets
        /// it back to null.
        /// </summary>
        private static Dictionary<string, string> Bases = null;

        public static void Init(Dictionary<string, object> config)
        {
            if(config.ContainsKey("enemies") == false)
            {
                Logger.Crash("config does not contain enemies data");
            }

            Dictionary<string, object> enemiesConfig = (Dictionary<string, object>)config["enemies"];

            Bases = new Dictionary<string, string>(32);
            // Each entry is enumerated as object and cast back to a string-object pair.
            foreach(object v in enemiesConfig)
            {
                KeyValuePair<string, object> kv = (KeyValuePair<string, object>)v;
                Dictionary<string, object> enemyData = (Dictionary<string, object>)kv.Value;

                EnemyTemplate enemy = new EnemyTemplate();
                enemy.Id = kv.Key;
                enemy.Name = getPossibleString(enemyData, "Name");
                enemy.Template = getPossibleString(enemyData, "Template");
                enemy.DeathFX = getPossibleString(enemyData, "DeathFX");
                enemy.DeathSFX = getPossibleString(enemyData, "DeathSFX");
                enemy.XP = getPossibleInt(enemyData, "XP");
                enemy.Weapon = getPossibleString(enemyData, "Weapon");
                enemy.BaseHealth = getPossibleInt(enemyData, "BaseHealth");
                enemy.MaxSpeed = getPossibleFloat(enemyData, "MaxSpeed");
                enemy.Acceleration = getPossibleFloat(enemyData, "Acceleration");
                enemy.RotateSpeed = getPossibleFloat(enemyData, "RotateSpeed");
                enemy.UIOffset = getPossibleFloat(enemyData, "UIOffset");
                enemy.Hover = getPossibleBool(enemyData, "Hover");
                enemy.NeedsLOS = getPossibleBool(enemyData, "NeedsLOS");

                if (enemyData.ContainsKey("Death") == true)
                {
                    // The cast throws if "Death" is not a list; items that are not dictionaries
                    // reach the Death constructor as null.
                    List<object> lst = (List<object>)enemyData["Death"];
                    enemy.Deaths = new Death[lst.Count];
                    int i = 0;
                    foreach (object o in lst)
                    {
                        enemy.Deaths[i++] = new Death(o as Dictionary<string, object>);
                    }
                }

                // The configured name is used as the key into the "objects" localization table and
                // replaced by the result.
                if(enemy.Name != null)
                {
                    enemy.Name = Localizer.lookup("objects", enemy.Name, null);
                }

                if(enemyData.ContainsKey("Base") == true)
                {
                    // Recorded rather than resolved here, so a base may appear later in the config
                    // than the enemy that uses it.
                    Bases[kv.Key] = enemyData["Base"].ToString();
                }

                Templates[kv.Key] = enemy;
            }

            fillBases();
        }

        private static void fillBases()
        {
            // Pairs are handled in dictionary enumeration order; nothing orders chained bases
            // before the enemies that derive from them.
            foreach(var kvp in Bases)
            {
                if (Templates.ContainsKey(kvp.Value) == false)
                {
                    Logger.Crash("no " + kvp.Value + " in base");
                }

                UpgradeMatrix.setRoot(kvp.Key, kvp.Value);

                // Both templates are fully read by now, so the copy runs from the base template
                // into the derived one.
                UnityUtils.copyFromBase(Templates[kvp.Value], Templates[kvp.Key]);
            }

            Bases.Clear();
            Bases = null;
        }

        /// <summary>
        /// Returns one death chosen by weight, or null when there is no list or when the drawn
        /// entry has no Template.
        /// </summary>
        public Death getSpecialDeath()
        {
            if(Deaths != null)
            {
                int total = 0;
                foreach (Death d in Deaths)
                {
                    total += d.Weight;
                }

                // The int overload excludes its upper bound, so which is 0..total-1. With weights 1
                // and 3, which 0 picks the first entry and 1..3 the second.
                int which = UnityEngine.Random.Range(0, total);
                int cur = 0;
                foreach (Death d in Deaths)
                {
                    cur += d.Weight;
                    // With all weights zero, which is 0 and no entry matches.
                    if (cur > which)
                    {
                        if(d.Template != null)
                        {
                            return d;
                        }
                        else
                        {
                            // An entry without a Template ends the search, so its weight acts as a
                            // chance of no special death. With weights 1 (no template) and 3, null
                            // comes back one time in four.
                            break;
                        }
                    }
                }
            }

            return null;
        }

        public class Death
        {
            public string Template = null;
            public string Animation = null;
            public string Bone = null;
            public int Weight = 0;

            /// <summary>
            /// Reads "Weight", "Template", "Anim" and "Bone"; "Anim" fills Animation.
            /// </summary>
            public Death(Dictionary<string, object> data)
            {
                Weight = SettingsReader.getPossibleInt(data, "Weight");
                Template = SettingsReader.getPossibleString(data, "Template");
                Animation = SettingsReader.getPossibleString(data, "Anim");
                Bone = SettingsReader.getPossibleString(data, "Bone");
            }
        }
    }
}
