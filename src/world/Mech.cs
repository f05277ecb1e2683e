/*
 * Wraps one mech's Id, template and damage, and derives its portraits, ability values, level,
 * repair time and combat eligibility from the template and the home Player's data. Most methods
 * look the mech up again through Player.getPlayer(Home) or UpgradeMatrix on each call rather than
 * caching, so results follow the current player state. The static sort orders a list by two
 * MechData order lists, then damage state, level and base health. setDamaged pushes the damaged
 * state onto a scene object's animation and eye flare.
 */
using UnityEngine;
using System.Collections.Generic;
using portraits;
using settings;
using combat;
using units;
using units.states;
using world;

namespace world
{
    public class Mech
    {
        public string Id = null;
        public MechTemplate Template = null;
        public float Damage = 0;

        /// <summary>
        /// Cache for getAbilityPortraitHighlight; null or empty means it is built on the next call.
        /// </summary>
        string abilityPortraitHighlight = null;

        public Mech()
        {
        }


        public Texture getPortrait()
        {
            return PortraitCache.GetPortrait(this, false);
        }

        public SpecialAbilityTemplate SpecialAbilityTemplate()
        {
            // Looks the ability up by the template's SpecialAbility key on every call; the ability
            // getters below all go through here.
            return units.SpecialAbilityTemplate.getTemplate(Template.SpecialAbility);
        }

        public string getPilotPortrait()
        {
            return Template.Pilot;
        }

        public string getAbilityPortrait()
        {
            return SpecialAbilityTemplate().PortraitIcon;
        }

        public string getAbilityPortraitHighlight()
        {
            // Built once and then reused, so later changes to the ability's PortraitIcon are not
            // seen.
            if (string.IsNullOrEmpty(abilityPortraitHighlight))
            {
                string[] tokens = SpecialAbilityTemplate().PortraitIcon.Split('_');
                abilityPortraitHighlight = string.Empty;
                // Keeps every underscore-separated token except the last, then replaces that last
                // token with "Pressed": "Icon_Laser_Idle" becomes "Icon_Laser_Pressed", and an
                // icon with no underscore becomes just "Pressed".
                for (int i = 0; i < tokens.Length - 1; i++ )
                {
                    abilityPortraitHighlight += tokens[i] + "_";
                }
                abilityPortraitHighlight += "Pressed";
            }
            return abilityPortraitHighlight;
        }

        public string getAbilityBackground()
        {
            return SpecialAbilityTemplate().PortraitBackground;
        }

        /// <summary>
        /// based on the templates you have earned
        /// </summary>
        public int getLevel()
        {
            int level = UpgradeMatrix.getLevel(Template.Id);

            return level;
        }

        /// <summary>
        /// Based on the templates you currently have built
        /// </summary>
        public int getTemplateIndex()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            // Index is taken from the home player's built mechs by this Id, unlike getLevel, which
            // reads UpgradeMatrix by template Id.
            return player.MechData.getTemplateIndex(Id);
        }

        public float abilityDamage()
        {
            SpecialAbilityTemplate ability = SpecialAbilityTemplate();

            WeaponTemplate weapon = ability.getWeapon();
            // Abilities without a weapon report zero damage.
            if (weapon != null)
            {
                return weapon.Damage;
            }

            return 0f;
        }

        public float repairBonus()
        {
            Player p = Player.getPlayer(UserSerialization.ELocation.Home);

            float repairBonus = 1;
            // The initial 1 is always replaced by the player's stored boost for this Id.
            repairBonus = p.MechData.getRepairBoost(Id);

            return repairBonus;
        }

        public int repairTime()
        {
            float repairTime = 0f;

            // While the tutorial override is active, the boost is ignored and the fixed tutorial
            // time is used.
            if (useTutorialOverrideRepairTime() == true)
            {
                repairTime = Tutorial.RepairTimeOverrideSeconds;
            }
            else
            {
                repairTime = Template.RepairTime;

                float repairBonus = this.repairBonus();

                if (repairBonus != 1.0f)
                {
                    // The boost is a multiplier, so a template time of 90 with a boost of 0.5
                    // gives 45.
                    repairTime *= repairBonus;
                }
            }


            // Rounds up, so 100.2 seconds becomes 101.
            return Mathf.CeilToInt(repairTime);
        }

        public int nonBonusRepairTime()
        {
            float repairTime = 0f;

            if (useTutorialOverrideRepairTime() == true)
            {
                repairTime = Tutorial.RepairTimeOverrideSeconds;
            }
            else
            {
                repairTime = Template.RepairTime;
            }


            return Mathf.CeilToInt(repairTime);
        }

        public bool canSelectForCombat()
        {
            Player p = Player.getPlayer(UserSerialization.ELocation.Home);

            // A mech counts as combat-ready only when the player has a Weapon component for it.
            if (p.getComponent(this, "Weapon", false, true) == null)
            {
                return false;
            }

            return true;
        }

        bool useTutorialOverrideRepairTime()
        {
            Player p = Player.getPlayer(UserSerialization.ELocation.Home);
            // Stage 0 disables the override; otherwise it applies until the player finishes that
            // tutorial stage.
            if (Tutorial.RepairTimeOverrideStage != 0 && p.TutorialData.isDone(Tutorial.RepairTimeOverrideStage) == false)
            {
                return true;
            }
            return false;
        }

        public void setDamaged(GameObject obj, bool damaged)
        {
            if (obj != null)
            {
                // The animation is skipped when no dispatcher or handler exists, but the eye flare
                // is still set.
                if (StateDispatcher.instance != null && StateDispatcher.instance.OnSetAnimation != null)
                {
                    StateDispatcher.instance.OnSetAnimation(obj.GetInstanceID(),
                                                               MechAnimController.EMode.Damaged,
                                                               damaged, false, -1f);
                }
                // Eye flare is on only for an undamaged mech.
                MechTemplate.setEyeFlare(null, obj, -1, !damaged, !damaged);
            }
        }

        /// <summary>
        /// Position of the mech's Id in the order list, matched by each entry's ToString; -1 if the
        /// list is null or lacks the Id.
        /// </summary>
        static int sortOrder(List<object> order, Mech mech) 
        {
            if (order != null) 
            {
                int count = 0;
                foreach (object obj in order) 
                {
                    string id = obj.ToString();
                    if (id == mech.Id) 
                    {
                        return count;
                    }
                    count++;
                }
            }
            return -1;
        }
        
        public static void sort(List<Mech> mechs, bool compareRepairing, bool damagedFirst)
        {
            // Sorts in place using only mechCompare.
            mechs.Sort(mechCompare);
        }
        
        static int compareOrder(List<object> order, Mech m1, Mech m2)
        {
            int o1 = sortOrder(order, m1);
            int o2 = sortOrder(order, m2);
            if (o1 != o2)
            {
                // Mechs in the list come before those not in it, and two unlisted mechs compare
                // equal: positions 2 and -1 return -1, putting m1 first.
                if (o1 >= 0 && o2 >= 0)
                {
                    return o1 - o2;
                }
                else if (o1 >= 0)
                {
                    return -1;
                }
                return 1;
            }
            return 0;
        }
        
        static int mechCompare(Mech m1, Mech m2)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            //Move combat ready mechs to top
            int result = compareOrder(player.MechData.getOrder(false), m1, m2);
            if (result != 0)
            {
                return result;
            }

            //Move repairing mechs
            result = compareOrder(player.MechData.getOrder(true), m1, m2);
            if (result != 0)
            {
                return result;
            }

            //Compare health if it's different
            float percentHealth1 = player.MechHealthPercentage(m1);
            float percentHealth2 = player.MechHealthPercentage(m2);
            // Any health below or above exactly 1 counts as damaged, and damaged mechs sort before
            // healthy ones.
            bool damaged1 = (percentHealth1 != 1f);
            bool damaged2 = (percentHealth2 != 1f);

            if (damaged1 != damaged2)
            {
                return (damaged1 ? -1 : 1);
            }

            //If they're still the same compare player level
            int level1 = UpgradeMatrix.getLevel(m1.Template.Id);
            int level2 = UpgradeMatrix.getLevel(m2.Template.Id);

            if (level1 != level2)
            {
                // Higher level first: levels 3 and 5 return 2, so m2 comes first.
                return level2 - level1;
            }

            // Last tie-break puts the higher BaseHealth first.
            return (m2.Template.BaseHealth - m1.Template.BaseHealth);
        }



    }
}
