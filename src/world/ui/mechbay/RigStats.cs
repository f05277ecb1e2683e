/*
 * Fills the mech bay's "Stats" table with one row per stat for a mech. Each row shows the base
 * value and, when equipped components change it, the modified value and the difference. update
 * computes modifier totals with ComponentUtils.stats and always writes health, speed, cooldown and
 * range rows. It then picks further rows from the type and fields of the mech's special ability
 * template. Rows are reused by index, cloned from the first row when the table is too short, and
 * rows past the last one written are deactivated before the table repositions. The instance
 * re-runs update on every loadout-change event until dispose unsubscribes it.
 */
using System;
using System.Collections.Generic;
using combat;
using UI;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
    public class RigStats
    {
        private Transform m_table;
        /// <summary>
        /// The last mech shown. The loadout-change handler redraws it, so update must run before
        /// that event first fires.
        /// </summary>
        private Mech m_mech;

        public RigStats(GameObject parent)
        {
            Transform statsParent = parent.getTransform("Stats");
            m_table = statsParent.gameObject.getTransform("Table");
            UIDispatcher.Instance.OnMechLoadoutChanged += onMechLoadoutChanged;
        }

        public void update(Mech mech)
        {
            m_mech = mech;

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            UITable table = m_table.GetComponentInChildren<UITable>();

            
            units.SpecialAbilityTemplate ability = units.SpecialAbilityTemplate.getTemplate(mech.Template.SpecialAbility);
            // vals starts as ComponentUtils' base values and is filled by stats with this mech's
            // component modifiers. Entries are read by fixed index; some are added to base values
            // and some are used as multipliers.
            var vals = ComponentUtils.baseValues();
            bool isLaser = ability.LaserSpeed != 0;
            ComponentUtils.stats(mech, player.MechData, vals);
            // The next table row to write. Each addStat call advances it, so the order of the
            // calls below is the order in which rows appear.
            int curIndex = 0;
            addStat(curIndex++, "ui:mechLoadout_health", mech.Template.BaseHealth, mech.Template.BaseHealth + vals[2], false);
            // Both base and modified speed are scaled by MechSpeedConversion, and the modifier is
            // added before scaling: MaxSpeed 4, modifier 1 and conversion 2 give 8 and 10.
            addStat(curIndex++, "ui:mechLoadout_speed", mech.Template.MaxSpeed * settings.ClientSettings.MechSpeedConversion, (mech.Template.MaxSpeed + vals[3]) * settings.ClientSettings.MechSpeedConversion, false);

            // Cooldown is the only stat passed smallerIsBetter, so a multiplier below 1 is shown
            // as an improvement.
            addStat(curIndex++, "ui:mechLoadout_abilityCooldown", ability.Cooldown, ability.Cooldown * vals[5], true);

            addStat(curIndex++, "ui:mechLoadout_abilityRange", ability.MaxRange, ability.MaxRange + vals[4], false);

            // First group of ability rows, where at most one branch runs. Laser abilities
            // (non-zero LaserSpeed) come first, then drone abilities (non-zero NumItems), then
            // non-blink abilities with a non-zero target limit.
            if (isLaser)
            {
                addStat(curIndex++, "ui:mechLoadout_laserDuration", ability.Timeout, ability.Timeout * vals[8], false);
                addStat(curIndex++, "ui:mechLoadout_laserRadius", ability.AOERadius, ability.AOERadius * vals[10], false);
            }
            else if (ability.NumItems != 0)
            {
                addStat(curIndex++, "ui:mechLoadout_abilityNumDrones", ability.NumItems, ability.NumItems + vals[25], false);
                // Drone time passes the same value twice, so addStat prints it plainly with no
                // difference.
                addStat(curIndex++, "ui:mechLoadout_abilityDroneTime", ability.PauseTimeout, ability.PauseTimeout, false);
            }
            else if (!(ability is units.BlinkSpecialAbilityTemplate) && ability.MaxTargets != 0)
            {
                addStat(curIndex++, "ui:mechLoadout_abilityMaxTargets", ability.MaxTargets, ability.MaxTargets + vals[9], false);
            }


            if (ability.Speed != 0)
            {
                addStat(curIndex++, "ui:mechLoadout_abilitySpeed", ability.Speed, ability.Speed * vals[12], false);
            }

            // Second group, again with at most one branch: shield, laser, blink, drone, and
            // otherwise a plain damage row. A laser ability therefore gets duration and radius
            // rows from the first group and a damage row from this one.
            if (ability is units.ShieldSpecialAbilityTemplate)
            {
                var ability2 = ability as units.ShieldSpecialAbilityTemplate;

                float shields = ability2.HitPoints;
                addStat(curIndex++, "ui:mechLoadout_abilityShields", shields, shields + vals[17], false);

                float shieldDecay = ability2.Decay;
                addStat(curIndex++, "ui:mechLoadout_abilityShieldDecay", shieldDecay, shieldDecay + vals[18], false);

                float decayDelay = ability2.DecayDelay;
                addStat(curIndex++, "ui:mechLoadout_abilityShieldDecayDelay", decayDelay, decayDelay + vals[19], false);
            }
            else if (isLaser)
            {
                float dps = ability.DPS(0);
                float dps2 = ability.DPS(vals[7]);
                // Base damage is DPS(0). The modified value evaluates DPS with modifier entry 7
                // and then multiplies by entry 6.
                addStat(curIndex++, "ui:mechLoadout_laserDamage", dps, dps2 * vals[6], false);
            }
            else if (ability is units.BlinkSpecialAbilityTemplate)
            {
                float dps = ability.DPS(0);
                addStat(curIndex++, "ui:mechLoadout_abilityDamage", dps, dps + vals[7], false);

                float radius = (ability as units.BlinkSpecialAbilityTemplate).AOERadius;
                addStat(curIndex++, "ui:mechLoadout_blinkRadius", radius, radius + vals[11], false);
            }
            else if (ability.NumItems != 0)
            {
                float dps = ability.DPS(0);
                float dps2 = ability.DPS(vals[23], (int)vals[25]);
                addStat(curIndex++, "ui:mechInfo_droneAbilityDamage", dps, dps2 * vals[6], false);

                // Drone stats come from the enemy template named by the ability's Template and
                // from that enemy's weapon.
                settings.EnemyTemplate enemy = settings.EnemyTemplate.Templates[ability.Template];
                WeaponTemplate weapon = WeaponTemplate.Templates[enemy.Weapon];
                float health = enemy.BaseHealth;
                addStat(curIndex++, "ui:mechInfo_droneHealth", health, health + vals[21], false);
                addStat(curIndex++, "ui:mechInfo_droneBaseDamage", weapon.Damage, weapon.Damage + vals[23], false);
            }
            else
            {
                string title;
                // Abilities whose id starts with "DrunkMissile" get a missile-specific header;
                // every other ability reaching this branch uses the generic damage header.
                if (mech.Template.SpecialAbility.StartsWith("DrunkMissile"))
                {
                    title = "ui:mechInfo_missileDamage";
                }
                else
                {
                    title = "ui:mechLoadout_abilityDamage";
                }
                float dps = ability.DPS(0);
                float dps2 = ability.DPS(vals[7], (int)vals[25]);
                addStat(curIndex++, title, dps, dps2 * vals[6], false);
            }

            // Hides rows left over from a mech that showed more stats: with 9 rows in the table
            // and 7 written, rows 7 and 8 become inactive.
            for (; curIndex < m_table.childCount; ++curIndex)
            {
                GameObject go = (m_table.GetChild(curIndex).gameObject);
                if (go.activeSelf)
                {
                    go.SetActive(false);
                }
            }

            table.Reposition();
        }

        public void dispose()
        {
            UIDispatcher.Instance.OnMechLoadoutChanged -= onMechLoadoutChanged;
        }
    
        #region callbacks
        void onMechLoadoutChanged()
        {
            update(m_mech);
        }
        #endregion

        /// <summary>
        /// Formats one stat. Equal values print val alone. Otherwise value1 is the modified value
        /// and value2 the absolute difference, each passed through DecimalPlaces with 2. The
        /// template follows direction: a rise when larger is better uses statValuePos, a fall when
        /// smaller is better uses statValueSmallPos, and anything else uses statValueNeg. For
        /// example, 100 to 120 with larger better fills statValuePos with 120 and 20.
        /// </summary>
        void addStat(int index, string header, float val, float modifiedVal, bool smallerIsBetter)
        {
            string decVal;
            if (val == modifiedVal)
            {
                decVal = val.ToString();
            }
            else
            {
                var dict = new Dictionary<string, string> { { "value1", utils.TextUtils.DecimalPlaces(modifiedVal, 2, true) }, { "value2", utils.TextUtils.DecimalPlaces(Mathf.Abs(modifiedVal - val), 2, true) } };

                if (!smallerIsBetter && modifiedVal > val)
                {
                    decVal = Localizer.lookup("ui:mechLoadout_statValuePos", dict);
                }
                else if (smallerIsBetter && modifiedVal < val)
                {
                    decVal = Localizer.lookup("ui:mechLoadout_statValueSmallPos", dict);
                }
                else
                {
                    decVal = Localizer.lookup("ui:mechLoadout_statValueNeg", dict);
                }
            }

            addStat(index, header, decVal);
        }

        /// <summary>
        /// Reuses the child at index when it exists and otherwise clones child 0, so the table
        /// needs at least one template row. A row is activated only if inactive. The header key is
        /// localized, while the value is written as given.
        /// </summary>
        void addStat(int index, string header, string val)
        {
            GameObject statComponent = null;
            if (index < m_table.childCount)
            {
                statComponent = m_table.GetChild(index).gameObject;
            }
            else
            {
                statComponent = UnityUtils.copy(m_table.GetChild(0).gameObject);
            }

            if (!statComponent.activeSelf)
            {
                statComponent.SetActive(true);
            }

            statComponent.setLabel("Label Header", Localizer.lookup(header));
            statComponent.setLabel("Label Stat", val);
        }
    }
}
