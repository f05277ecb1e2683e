/*
 * Builds the static BoostTemplates table from config["boosts"], loading each entry as an
 * ObjectTemplate and adding duration and bonus fields. Entries that name a Base are copied from
 * that base in a second pass, after every boost exists. Repair boosts then receive localised
 * descriptions whose text includes the repair percentage and the duration.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace settings
{
    public class BoostTemplate : ObjectTemplate
    {
        public int Duration;
        public float MeritBonus;
        public float XPBonus;
        public float RepairBonus;
        public string BackgroundTemplate;

        public static Dictionary<string, BoostTemplate> BoostTemplates = null;

        /// <summary>
        /// Each call replaces BoostTemplates with a new dictionary.
        /// </summary>
        public static void InitBoosts(Dictionary<string, object> config)
        {
            if (!config.ContainsKey("boosts"))
            {
                Logger.Crash("config does not contain boosts data");
            }

            {
                BoostTemplates = new Dictionary<string, BoostTemplate>();
                bases = new Dictionary<string, string>(32);

                Dictionary<string, object> boosts = (Dictionary<string, object>)config["boosts"];
                foreach (KeyValuePair<string, object> pair in boosts)
                {
                    Dictionary<string, object> boostConfig = (Dictionary<string, object>)pair.Value;
                    BoostTemplate template = new BoostTemplate();
                    float repairBonus = getPossibleFloat(boostConfig, "RepairBonus");
                    object desc = null;
                    // For repair boosts, Desc is removed from the config dictionary before
                    // loadObject and put back on the template afterwards. loadObject therefore
                    // does not process it, and the template keeps the raw key that setRepairDesc
                    // later localises. This changes the caller's config dictionary.
                    if (repairBonus != 0.0f && boostConfig.ContainsKey("Desc"))
                    {
                        desc = boostConfig["Desc"];
                        boostConfig.Remove("Desc");
                    }
                    ObjectTemplate.loadObject(template, pair.Key, boostConfig);
                    template.localiseTags();
                    template.Label = getPossibleString(boostConfig, "Label");
                    template.Duration = getPossibleInt(boostConfig, "Duration");
                    template.MeritBonus = getPossibleFloat(boostConfig, "MeritBonus");
                    template.XPBonus = getPossibleFloat(boostConfig, "XPBonus");
                    template.LUTIndex = getPossibleInt(boostConfig, "LUTIndex");
                    template.BackgroundTemplate = getPossibleString(boostConfig, "BackgroundTemplate");
                    template.RepairBonus = (float)repairBonus;
                    if (desc != null)
                    {
                        template.Desc = (string)desc;
                    }
                    BoostTemplates[pair.Key] = template;

                    // A derived boost gets an empty Name and is recorded for fillBases. That pass
                    // runs once all entries are loaded, so a base listed later in the config is
                    // still found.
                    if (boostConfig.ContainsKey("Base"))
                    {

                        template.Name = string.Empty;
                        bases[pair.Key] = boostConfig["Base"].ToString();
                    }

                }
                fillBases();
            }
        }
        static Dictionary<string, string> bases;
        /// <summary>
        /// Copies each base into its derived boost. When the base repairs, the derived Desc is
        /// localised from the base's Desc while it is still a raw key; the bases themselves are
        /// localised only after the loop, so every derived boost reads the raw key. Repair boosts
        /// that are neither derived nor a base are localised last, and the bases map is released.
        /// </summary>
        static void fillBases()
        {
                HashSet<BoostTemplate> removeMe = new HashSet<BoostTemplate>();
                foreach (KeyValuePair<string, string> pair in bases)
                {
                    if (!BoostTemplates.ContainsKey(pair.Value))
                        Logger.Bomb("no " + pair.Value + " in base");
                    utils.UnityUtils.copyFromBase(BoostTemplates[pair.Value], BoostTemplates[pair.Key]);
                    BoostTemplate baseBoost = BoostTemplates[pair.Value];
                    BoostTemplate boost = BoostTemplates[pair.Key];
                    if (baseBoost.RepairBonus != 0.0f)
                    {
                        boost.setRepairDesc(baseBoost.Desc);
                        if (!removeMe.Contains(baseBoost))
                            removeMe.Add(baseBoost);

                    }
                
                }
                foreach (BoostTemplate boost in removeMe)
                {
                    boost.setRepairDesc(boost.Desc);
                }
                foreach (KeyValuePair<string, BoostTemplate> pair in BoostTemplates)
                {
                    if (pair.Value.RepairBonus != 0.0f && !bases.ContainsKey(pair.Key) && !removeMe.Contains(pair.Value))
                        pair.Value.setRepairDesc(pair.Value.Desc);
                }
                removeMe.Clear();
                bases.Clear();
                bases = null;
        }
        /// <summary>
        /// The value parameter is (1 - RepairBonus) × 100, rounded; for example, RepairBonus 0.75
        /// gives 25. desc is looked up in the objects table with value and duration, and the result
        /// replaces Desc.
        /// </summary>
        void setRepairDesc(string desc)
        {
            Dictionary<string,string> parms = new Dictionary<string,string>();
            parms.Add("value", Mathf.Round((1.0f - RepairBonus)*100.0f).ToString());
            parms.Add("duration", TimeUtils.format(Duration));
            Desc = Localizer.lookup("objects", desc, parms);
        }

        /// <summary>
        /// Repair boosts, and the plasmaRepair id, use the base model name with "_Shop" appended.
        /// </summary>
        public override string getModelTemplate()
        {
            string modelTemplate = base.getModelTemplate();
            if (RepairBonus != 0.0f || Id == "plasmaRepair")
            {
                modelTemplate += "_Shop";
            }
            return modelTemplate;
        }
        }
    }
