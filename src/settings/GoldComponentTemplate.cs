/*
 * Extends a component template with a nested template built from the "Gold" sub-dictionary, which
 * also supplies MaxCharges. Damage addition and ability cooldown bonus use the nested value when
 * it is set and fall back to the base value otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using world;
using utils;

namespace settings
{
    public class GoldComponentTemplate : ComponentTemplate
    {
        public const string GOLD_DATA = "Gold";
        public const string ITEM_NAME = "goldCharge";

        public ComponentTemplate GoldTemplate = null;

        public int MaxCharges = 0;


        public GoldComponentTemplate()
        {
        }

        public override void read(Dictionary<string, object> templateData)
        {
            base.read(templateData);

            // The indexer throws if "Gold" is missing, and "as" yields null if its value is not a
            // dictionary.
            Dictionary<string, object> td = templateData[GOLD_DATA] as Dictionary<string, object>;
            MaxCharges = SettingsReader.getPossibleInt(td, "MaxCharges");

            GoldTemplate = new ComponentTemplate();
            GoldTemplate.read(td);
        }

        public override float weaponDamageAddition(string prefix)
        {
            // A nonzero gold addition replaces the base addition rather than adding to it.
            float add = GoldTemplate.weaponDamageAddition(prefix);
            if (add != 0)
            {
                return add;
            }

            return base.weaponDamageAddition(prefix);
        }

        public override float getAbilityCooldownBonus()
        {
            float multi = GoldTemplate.getAbilityCooldownBonus();
            // Both 0 and 1 count as no gold bonus, and either leads to the base value.
            if (multi != 0 && multi != 1)
            {
                return multi;
            }

            return base.getAbilityCooldownBonus();
        }
    }
}
