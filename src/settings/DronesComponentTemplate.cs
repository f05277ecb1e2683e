/*
 * Extends a component template with a second, nested template that holds the values used for
 * drones. read fills the base from the whole dictionary and then fills the nested template from
 * its "Drones" sub-dictionary. Queries flagged as drone (apply, weapon range, crit) are answered
 * by the nested template, as is damage under DRONE_PREFIX. All other queries go to the base. read
 * must run first, because the nested template stays null until then.
 */
using System.Collections.Generic;

using UnityEngine;

using utils;
using world;

namespace settings
{
    public class DronesComponentTemplate : ComponentTemplate
    {
        public const string DRONES_DATA = "Drones";

        public ComponentTemplate DronesTemplate = null;

        public DronesComponentTemplate()
        {
        }

        public override void read(Dictionary<string, object> templateData)
        {
            base.read(templateData);

            // Created even when "Drones" is absent, so later drone queries read an unfilled
            // template instead of hitting null.
            DronesTemplate = new ComponentTemplate();

            if (templateData.ContainsKey(DRONES_DATA))
            {
                object droneData = templateData[DRONES_DATA];
                // The cast throws if the "Drones" value is not a string-keyed dictionary.
                Dictionary<string, object> dd = (Dictionary<string, object>)droneData;
                DronesTemplate.read(dd);
            }
        }

        public override void apply(Mech mech, GameObject obj, bool drone, string allianceInsignia)
        {
            if (drone)
            {
                // Returns before the base values are applied, so a drone gets only the nested
                // values; the nested template is told it is not a drone.
                DronesTemplate.apply(mech, obj, false, allianceInsignia);
                return;
            }

            base.apply(mech, obj, drone, allianceInsignia);
        }

        public override void getMaxStats(System.Reflection.FieldInfo[] infos, Dictionary<string, float> stats, string prefix)
        {
            base.getMaxStats(infos, stats, prefix);
            // Drone stats are always gathered under DRONE_PREFIX, whatever prefix the caller
            // passed.
            DronesTemplate.getMaxStats(infos, stats, DRONE_PREFIX);
        }

        public override float weaponDamageAddition(string prefix)
        {
            if (prefix == DRONE_PREFIX)
            {
                return DronesTemplate.WeaponDamageAddition;
            }

            return base.weaponDamageAddition(prefix);
        }

        public override float weaponRangeAddition(bool drone)
        {
            if (drone)
            {
                return DronesTemplate.WeaponRangeAddition;
            }

            return base.weaponRangeAddition(drone);
        }

        public override string getCrit(bool drone)
        {
            if (drone)
            {
                return DronesTemplate.Crit;
            }

            return base.getCrit(drone);
        }

        protected override Dictionary<string, string> descSubs()
        {
            Dictionary<string, string> def = base.descSubs();
            // A substitution is added only for a nonzero value, so a zero addition leaves its key
            // absent.
            if (DronesTemplate.HealthAddition != 0.0f)
            {
                def["drone_health_addition"] = DronesTemplate.HealthAddition.ToString();
            }
            if (DronesTemplate.WeaponDamageAddition != 0.0f)
            {
                def["drone_weapon_damage_addition"] = DronesTemplate.WeaponDamageAddition.ToString();
            }
            if (DronesTemplate.WeaponRangeAddition != 0.0f)
            {
                def["drone_weapon_range_addition"] = DronesTemplate.WeaponRangeAddition.ToString();
            }

            return def;
        }
    }
}
