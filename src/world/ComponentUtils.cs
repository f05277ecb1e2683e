/*
 * Turns a mech's equipped components into the numbers that gameplay and the loadout screens need.
 * Each query method fetches the mech's loadout through MechData.getLoadout, resolves every value's
 * string form to a ComponentTemplate, and folds one template field into a running result:
 * additions are summed, and multipliers are multiplied only when nonzero, because zero marks a
 * field the component leaves unset. For comparison views, baseValues creates a float array indexed
 * by the constants below, the two stats overloads accumulate one template or a whole loadout into
 * it, and value, name, getIcon, lowerIsBetter and valueIsPercent turn each slot into a displayed
 * figure, label and style. The getStats overloads build per-component tooltip rows, either as Stat
 * objects or as parallel label and value string lists.
 */
using System.Collections.Generic;
using settings;
using combat;
using units;
using utils;
namespace world
{
/// <summary>
/// Static helpers only; instances hold no state, and every method works from the mech, loadout or
/// template passed to it.
/// </summary>
public class ComponentUtils
{
    /// <summary>
    /// Each constant is one more than the previous one, so they form the dense indices 0 to Max
    /// minus 1 of the arrays built by baseValues. Inserting a constant shifts every index after it,
    /// and every switch and array access in this class moves with it.
    /// </summary>
    public const int WeaponDamage = 0;
    public const int WeaponRange = WeaponDamage + 1;
    public const int HealthAddition = WeaponRange + 1;
    public const int SpeedAddition = HealthAddition + 1;
    public const int AbilityRangeAddition = SpeedAddition + 1;
    public const int AbilityCooldownBonus = AbilityRangeAddition + 1;
    public const int AbilityDamageBonus = AbilityCooldownBonus + 1;
    public const int AbilityDamageAddition = AbilityDamageBonus + 1;
    public const int AbilityTimeoutBonus = AbilityDamageAddition + 1;
    public const int AbilityMaxTargets = AbilityTimeoutBonus + 1;
    public const int AbilityAoEBonus = AbilityMaxTargets + 1;
    public const int AbilityAoEAddition = AbilityAoEBonus + 1;
    public const int AbilitySpeedBonus = AbilityAoEAddition + 1;
    public const int AbilityTargetingTimeBonus = AbilitySpeedBonus + 1;
    public const int HealthBonus = AbilityTargetingTimeBonus + 1;
    public const int AbilityWeaponRadius = HealthBonus + 1;
    public const int AbilityPauseTimeoutBonus = AbilityWeaponRadius + 1;
    public const int AbilityShieldAddition = AbilityPauseTimeoutBonus + 1;
    public const int AbilityShieldDecayAddition = AbilityShieldAddition + 1;
    public const int AbilityShieldDecayDelayAddition = AbilityShieldDecayAddition + 1;
    public const int AbilityAoEDamage = AbilityShieldDecayDelayAddition + 1;
    public const int DroneHealthAddition = AbilityAoEDamage + 1;
    public const int DroneWeaponRangeAddition = DroneHealthAddition + 1;
    public const int DroneWeaponDamageAddition = DroneWeaponRangeAddition + 1;
    public const int AbilityLineDamageBonus = DroneWeaponDamageAddition + 1;
    public const int AbilityDrones = AbilityLineDamageBonus + 1;
    /// <summary>
    /// Anti01 to Anti04 must stay consecutive: baseValues, maxStats and valueIsPercent walk them as
    /// a range, and getStats numbers modifier rows upward from Anti01.
    /// </summary>
    public const int Anti01 = AbilityDrones + 1;
    public const int Anti02 = Anti01 + 1;
    public const int Anti03 = Anti02 + 1;
    public const int Anti04 = Anti03 + 1;
    public const int Armor = Anti04 + 1;
    public const int ShieldArmor = Armor + 1;
    public const int LaserSpeedBonus = ShieldArmor + 1;
    public const int WeaponRangeAddition = LaserSpeedBonus + 1;
    public const int WeaponDamageAddition = WeaponRangeAddition + 1;
    public const int WeaponCritical = WeaponDamageAddition + 1;
    /// <summary>
    /// Max is the slot count, 36 with the constants above, and sizes the array in baseValues, so it
    /// must stay last.
    /// </summary>
    public const int Max = WeaponCritical + 1;
    #region LOADOUT UTILITIES
    /// <summary>
    /// Starts at 1 and multiplies in the health-state factor that Settings gives for the mech's
    /// current health percentage, then every nonzero component cooldown bonus. With a factor of 1
    /// and components at 0.9 and 0.8, the result is 0.72. A null loadout leaves only the health
    /// factor. This is the only loadout query here that takes a Player, because it needs the live
    /// health value.
    /// </summary>
    public static float abilityCooldownMultiplier(Mech mech, Player player)
    {
        float result = 1;
        float healthPercent = player.MechHealthPercentage(mech);
        result *= Settings.getHealthStateAbilityCooldown(healthPercent);
        Dictionary<string, object> loadout = player.MechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                float bonus = template.getAbilityCooldownBonus();
                // Zero means the component does not set this bonus. Multiplying by it would wipe
                // out the whole product, so it is skipped.
                if (bonus != 0)
                {
                    result *= bonus;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Applies each component's multiplier and then its addition in turn, so the result depends on
    /// the loadout's enumeration order. From range 10, component A (bonus 1.5) and then B (addition
    /// 2) give 15 and then 17, while B and then A give 12 and then 18.
    /// </summary>
    public static float abilityMaxRange(Mech mech, float range, MechData mechData)
    {
        float result = range;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityRangeBonus != 0)
                {
                    result *= template.AbilityRangeBonus;
                }
                // The addition is applied on every component, including those whose bonus is zero.
                // A zero addition leaves the range unchanged.
                result += template.AbilityRangeAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Product of all nonzero AbilityDamageBonus values. It is 1 when the loadout is null or no
    /// component sets a bonus.
    /// </summary>
    public static float abilityDamageMultiplier(Mech mech, MechData mechData)
    {
        float result = 1;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityDamageBonus != 0)
                {
                    result *= template.AbilityDamageBonus;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Sum of every component's AbilityDamageAddition, or 0 for a null loadout. Callers combine
    /// this with the multiplier above themselves.
    /// </summary>
    public static float abilityDamageAddition(Mech mech, MechData mechData)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.AbilityDamageAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Product of the nonzero AbilitySpeedBonus values, defaulting to 1.
    /// </summary>
    public static float abilitySpeedMultiplier(Mech mech, MechData mechData)
    {
        float result = 1;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilitySpeedBonus != 0)
                {
                    result *= template.AbilitySpeedBonus;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Product of the nonzero AbilityTargetingTimeBonus values, defaulting to 1.
    /// </summary>
    public static float abilityAbilityTargetingTimeMultiplier(Mech mech, MechData mechData)
    {
        float result = 1;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityTargetingTimeBonus != 0)
                {
                    result *= template.AbilityTargetingTimeBonus;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Scales the caller's base timeout in place, multiplying and then adding per component in
    /// loadout order, the same way as abilityMaxRange. From 2, a bonus of 1.5 and then an addition
    /// of 0.5 give 3.5. A null loadout returns val unchanged.
    /// </summary>
    public static float abilityAbilityPauseTimeout(Mech mech, float val, MechData mechData)
    {
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityPauseTimeoutBonus != 0)
                {
                    val *= template.AbilityPauseTimeoutBonus;
                }
                val += template.AbilityPauseTimeoutAddition;
            }
        }
        return val;
    }
    /// <summary>
    /// Product of the nonzero AbilityRadiusBonus values, defaulting to 1. abilityRadiusAddition
    /// supplies the additive part separately.
    /// </summary>
    public static float abilityAbilityRadiusMultiplier(Mech mech, MechData mechData)
    {
        float result = 1;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityRadiusBonus != 0)
                {
                    result *= template.AbilityRadiusBonus;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Sum of AbilityRadiusAddition across the loadout, 0 when none.
    /// </summary>
    public static float abilityRadiusAddition(Mech mech, MechData mechData)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.AbilityRadiusAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Product of the nonzero AbilityRadiusDamageMultiplier values, defaulting to 1.
    /// </summary>
    public static float abilityRadiusDamageMultiplier(Mech mech, MechData mechData)
    {
        float result = 1;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityRadiusDamageMultiplier != 0)
                {
                    result *= template.AbilityRadiusDamageMultiplier;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Sum of AbilityAoEDamage across the loadout. It starts at 0, so a mech with no such
    /// components deals no extra area damage from here.
    /// </summary>
    public static float abilityRadiusDamage(Mech mech, MechData mechData)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.AbilityAoEDamage;
            }
        }
        return result;
    }
    /// <summary>
    /// Integer sum of AbilityNumLasersAddition, so two components adding 1 each give 2 extra
    /// lasers.
    /// </summary>
    public static int abilityNumLasersAddition(Mech mech, MechData mechData)
    {
        int result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.AbilityNumLasersAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Product of the nonzero LaserSizeMultiplier values, defaulting to 1.
    /// </summary>
    public static float abilityLaserMultiplier(Mech mech, MechData mechData)
    {
        float result = 1f;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.LaserSizeMultiplier != 0)
                {
                    result *= template.LaserSizeMultiplier;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Product of the nonzero LaserSpeedMultiplier values, defaulting to 1.
    /// </summary>
    public static float abilityLaserSpeedMultiplier(Mech mech, MechData mechData)
    {
        float result = 1f;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.LaserSpeedMultiplier != 0)
                {
                    result *= template.LaserSpeedMultiplier;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Product of the nonzero AbilityTimeoutMultiplier values, defaulting to 1.
    /// </summary>
    public static float abilityTimeoutMultiplier(Mech mech, MechData mechData)
    {
        float result = 1f;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityTimeoutMultiplier != 0)
                {
                    result *= template.AbilityTimeoutMultiplier;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Line damage bonuses are summed, not multiplied: components with 0.2 and 0.1 give 0.3, and
    /// none gives 0. value multiplies this total by the ability's base DPS.
    /// </summary>
    public static float abilityLineDamageBonus(Mech mech, MechData mechData)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.AbilityLineDamageBonus != 0)
                {
                    result += template.AbilityLineDamageBonus;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Integer sum of AbilityMaxTargetsAddition, added later to the ability's own MaxTargets.
    /// </summary>
    public static int abilityMaxTargetsAddition(Mech mech, MechData mechData)
    {
        int result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.AbilityMaxTargetsAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Integer sum of AbilityDronesAddition, added later to the ability's NumItems.
    /// </summary>
    public static int abilityDronesAddition(Mech mech, MechData mechData)
    {
        int result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.AbilityDronesAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Sum of AbilityShieldAddition only. The shield ability's base HitPoints is added by the
    /// caller.
    /// </summary>
    public static float abilityShieldAddition(Mech mech, MechData mechData)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.AbilityShieldAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Fills the caller's ShieldInfo in place rather than returning a new one. The four fields are
    /// reset first so reusing the same object across calls never carries totals over. HitPoints,
    /// Decay and DecayDelay end as sums of the component additions only.
    /// </summary>
    public static void abilityShieldInfo(Mech mech, MechData mechData, Shield.ShieldInfo shieldInfo)
    {
        shieldInfo.ArmorTemplate = null;
        shieldInfo.HitPoints = 0;
        shieldInfo.Decay = 0;
        shieldInfo.DecayDelay = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                shieldInfo.HitPoints += template.AbilityShieldAddition;
                shieldInfo.Decay += template.AbilityShieldDecayAddition;
                shieldInfo.DecayDelay += template.AbilityShieldDecayDelayAddition;
                // When several components name a shield armor, the last one in loadout order wins,
                // because each assignment overwrites the previous one.
                if (template.ShieldArmor != null)
                {
                    shieldInfo.ArmorTemplate = ArmorTemplate.Templates[template.ShieldArmor];
                }
            }
        }
    }
    /// <summary>
    /// Sums each component's own weaponRangeAddition, passing the drone flag through so each
    /// template can report a different range for drone weapons.
    /// </summary>
    public static float weaponRangeAddition(Mech mech, MechData mechData, bool drone)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.weaponRangeAddition(drone);
            }
        }
        return result;
    }
    /// <summary>
    /// The prefix is passed straight to each template's weaponDamageAddition, and the returned
    /// amounts are summed.
    /// </summary>
    public static float weaponDamageAddition(Mech mech, MechData mechData, string prefix)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.weaponDamageAddition(prefix);
            }
        }
        return result;
    }
    /// <summary>
    /// Sum of WeaponAutoReloadAddition, 0 when there is no loadout.
    /// </summary>
    public static float weaponAutoReloadAddition(Mech mech, MechData mechData)
    {
        float result = 0;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                result += template.WeaponAutoReloadAddition;
            }
        }
        return result;
    }
    /// <summary>
    /// Takes the loadout dictionary directly and does not check it for null, unlike the mech-based
    /// queries. Each component adds and then multiplies in turn, so order matters. From 100, A
    /// (bonus 1.1) and then B (+20) give 110 and then 130, whereas value sums all additions before
    /// applying the product and gives (100+20)*1.1 = 132.
    /// </summary>
    public static float health(float original, Dictionary<string, object> mechLoadout)
    {
        foreach (KeyValuePair<string, object> kgp in mechLoadout)
        {
            ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
            original += template.HealthAddition;
            if (template.HealthBonus != 0)
            {
                original *= template.HealthBonus;
            }
        }
        return original;
    }
    /// <summary>
    /// Merges the Modifiers of every component that has Ability-type entries into one object. It
    /// returns null, not an empty Modifiers, when none qualify, so callers must check for null.
    /// </summary>
    public static Modifiers abilityModifiers(Mech mech, MechData mechData)
    {
        Modifiers result = null;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.Modifiers != null && template.Modifiers.valid(Modifiers.Type.Ability))
                {
                    // The result is created only when the first qualifying component is met, which
                    // is what keeps the null return for loadouts without ability modifiers.
                    if (result == null)
                    {
                        result = new Modifiers();
                    }
                    result.addValues(template.Modifiers, Modifiers.Type.Ability);
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Returns the armor of the first component in loadout order that names one, stopping there.
    /// abilityShieldInfo and abilityCrit keep the last match instead. Null when no component has
    /// armor or there is no loadout.
    /// </summary>
    public static ArmorTemplate getArmor(Mech mech, MechData mechData)
    {
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                if (template.Armor != null)
                {
                    return ArmorTemplate.Templates[template.Armor];
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Scans the whole loadout and keeps the last non-null crit id, so a later component overrides
    /// an earlier one. Null when no component reports a crit for the given drone flag.
    /// </summary>
    public static string abilityCrit(Mech mech, MechData mechData, bool drone)
    {
        string result = null;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                string crit = template.getCrit(drone);
                if (crit != null)
                {
                    result = crit;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Loadout keys are slot numbers in string form, so type 3 looks up the key "3". The result
    /// stays -1 when the loadout is null or that slot is empty.
    /// </summary>
    public static int LUTIndex(Mech mech, MechData mechData, int type)
    {
        int result = -1;
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            string temp = type.ToString();
            if (loadout.ContainsKey(temp))
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(loadout[temp].ToString());
                result = template.LUTIndex;
            }
        }
        // For type 3 only, a result of 0 or less (a missing slot, or a component whose LUTIndex is
        // 0) falls back to the mech's special-ability template. Other types return 0 or -1 as they
        // are.
        if (result <= 0 && type == 3)
        {
            SpecialAbilityTemplate specialAbilityTemplate = mech.SpecialAbilityTemplate();
            return specialAbilityTemplate.LUTIndex;
        }
        return result;
    }
    #endregion
    #region UI STATS
    /// <summary>
    /// A multiplier is worth showing or applying only when it is set (not 0) and changes something
    /// (not 1).
    /// </summary>
    private static bool interestingBonus(float bonus)
    {
        return bonus != 0f && bonus != 1;
    }
    /// <summary>
    /// Shows a multiplier as a whole percent of the base: 0.85 substitutes 85 and 1.2 substitutes
    /// 120, rounded by Mathf.RoundToInt.
    /// </summary>
    private static string bonus(float bonus)
    {
        return utils.Localizer.lookup("ui:genericPercent", utils.Localizer.sub("value", UnityEngine.Mathf.RoundToInt(bonus * 100).ToString()));
    }
    /// <summary>
    /// One tooltip row. Index holds one of the slot constants so the row can be matched with value,
    /// name and getIcon. CompareValue stays at float.MaxValue, meaning unset, unless the caller
    /// stores an absolute figure for comparison.
    /// </summary>
    public class Stat
    {
        public string Name;
        public string Locale;
        public float Value;
        public float CompareValue;
        public EType Type;
        public int Index;
        public Stat(string name, float val, int index)
        {
            this.Name = name;
            this.Value = val;
            this.Index = index;
            this.Type = EType.Default;
            this.CompareValue = float.MaxValue;
        }
        public Stat(string name, float val, int index, EType type)
        {
            this.Name = name;
            this.Value = val;
            this.Index = index;
            this.Type = type;
            this.CompareValue = float.MaxValue;
        }
        /// <summary>
        /// Returns the ratio of this row to another. When this row carries a CompareValue both
        /// CompareValues are used, for example 5 against 4 gives 1.25; otherwise the displayed
        /// Values are divided. Only this row's CompareValue is checked. Float division by zero
        /// gives infinity or NaN and does not throw.
        /// </summary>
        public float comparePercent(Stat compare)
        {
            if (this.CompareValue != float.MaxValue)
            {
                return this.CompareValue / compare.CompareValue;
            }
            else
            {
                return this.Value / compare.Value;
            }
        }
        public string getValue()
        {
            // LowPercent and HighPercent render the same way, Value times 100 rounded. The
            // difference between them matters only to code that reads Type.
            if (this.Type == EType.LowPercent)
            {
                return Localizer.lookup("ui", "genericPercent", Localizer.sub("value", UnityEngine.Mathf.Round(this.Value * 100).ToString()));
            }
            else if (this.Type == EType.HighPercent)
            {
                return Localizer.lookup("ui", "genericPercent", Localizer.sub("value", UnityEngine.Mathf.Round(this.Value * 100).ToString()));
            }
            else if (this.Type == EType.Addition)
            {
                // Positive additions are wrapped in the genericPlus text with one decimal place.
                // Zero and negative values are formatted with two decimal places and no plus text,
                // so a negative value shows only its own sign.
                if (this.Value > 0f)
                {
                    return Localizer.lookup("ui", "genericPlus", Localizer.sub("value", TextUtils.DecimalPlaces(this.Value, 1, true)));
                }
                else
                {
                    return TextUtils.DecimalPlaces(this.Value, 2, true);
                }
            }
            else if (this.Type == EType.AdditionTime)
            {
                // The seconds text is built first so that the plus wrapper, when used, contains
                // the whole time string.
                string time = TextUtils.DecimalPlaces(this.Value, 2, true);
                string result = Localizer.lookup("ui:time_formatSeconds", Localizer.sub("seconds", time));
                if (this.Value > 0)
                {
                    return Localizer.lookup("ui", "genericPlus", Localizer.sub("value", result));
                }
                else
                {
                    return result;
                }
            }
            // Default rows, such as absolute damage or range, are formatted with one decimal
            // place.
            return TextUtils.DecimalPlaces(this.Value, 1, true);
        }
        /// <summary>
        /// Chooses the format in getValue. Addition and AdditionTime mark deltas, and the two
        /// percent kinds mark multipliers.
        /// </summary>
        public enum EType
        {
            Default,
            Addition,
            AdditionTime,
            LowPercent,
            HighPercent,
        }
    }
    /// <summary>
    /// Builds tooltip rows for one component as it would act on this mech. Rows appear in the fixed
    /// order of the checks below. The flags let the ability-specific branches show one absolute
    /// figure and suppress the generic rows that the figure already includes.
    /// </summary>
    public static List<Stat> getStats(ComponentTemplate template, Mech mech)
    {
        List<Stat> result = new List<Stat>();
        // Looked up for every component, not only ability ones, because the max-targets and drones
        // rows below read the ability's base values for their CompareValue.
        SpecialAbilityTemplate abilityTemplate = SpecialAbilityTemplate.Templates[mech.Template.SpecialAbility];
        bool lineStatsAdded = false;
        bool advPauseTimoutStatsAdded = false;
        bool shieldStatsAdded = false;
        if (template.Type == "Ability")
        {
            // The branches match the mech's special-ability name by prefix, and only the first
            // matching prefix applies.
            if (mech.Template.SpecialAbility.StartsWith("CuttingLaser"))
            {
                // Absolute damage equals base plus addition, times the bonus when it is set. A
                // base of 40, an addition of 10 and a bonus of 1.2 give 60.
                float damage = abilityTemplate.getDamage(null);
                float tooltipDamage = damage;
                tooltipDamage += template.AbilityDamageAddition;
                if (template.AbilityDamageBonus != 0)
                {
                    tooltipDamage *= template.AbilityDamageBonus;
                }
                lineStatsAdded = true;
                Stat damageStat = new Stat(Localizer.lookup("ui", "loadout_abilityDamageAddition"), tooltipDamage, ComponentUtils.AbilityDamageAddition);
                result.Add(damageStat);
            }
            else if (mech.Template.SpecialAbility.StartsWith("DrunkMissiles"))
            {
                float damage = abilityTemplate.DPS();
                float tooltipDamage = damage;
                // When the component supplies its own ability weapon, that weapon's Damage
                // replaces the ability's DPS as the starting figure before the addition and bonus
                // are applied.
                if (template.AbilityWeapon != null)
                {
                    WeaponTemplate weapon = WeaponTemplate.Templates[template.AbilityWeapon];
                    tooltipDamage = weapon.Damage;
                }
                tooltipDamage += template.AbilityDamageAddition;
                if (template.AbilityDamageBonus != 0)
                {
                    tooltipDamage *= template.AbilityDamageBonus;
                }
                lineStatsAdded = true;
                Stat damageStat = new Stat(Localizer.lookup("ui", "loadout_abilityDamageAddition"), tooltipDamage, ComponentUtils.AbilityDamageAddition);
                result.Add(damageStat);
            }
            else if (mech.Template.SpecialAbility.StartsWith("Dash"))
            {
                // Same computation as the cutting-laser branch, but it starts from the ability's
                // DPS.
                float damage = abilityTemplate.DPS();
                float tooltipDamage = damage;
                tooltipDamage += template.AbilityDamageAddition;
                if (template.AbilityDamageBonus != 0)
                {
                    tooltipDamage *= template.AbilityDamageBonus;
                }
                lineStatsAdded = true;
                Stat damageStat = new Stat(Localizer.lookup("ui", "loadout_abilityDamageAddition"), tooltipDamage, ComponentUtils.AbilityDamageAddition);
                result.Add(damageStat);
            }
            else if (mech.Template.SpecialAbility.StartsWith("Shield"))
            {
                shieldStatsAdded = true;
                // This depends on abilities whose name starts with Shield using a
                // ShieldSpecialAbilityTemplate. Otherwise the as-cast gives null and reading
                // HitPoints throws.
                float shield = (abilityTemplate as ShieldSpecialAbilityTemplate).HitPoints;
                shield += template.AbilityShieldAddition;
                result.Add(new Stat(Localizer.lookup("ui:loadout_abilityShieldAddition"), shield, ComponentUtils.AbilityShieldAddition));
            }
        }
        if (template.Weapon != null)
        {
            WeaponTemplate weapon = WeaponTemplate.Templates[template.Weapon];
            // The DPS row is left out when an ability damage row was already added, so the tooltip
            // never shows two damage figures. The range row and crit rows are still added.
            if (!lineStatsAdded)
            {
                result.Add(new Stat(Localizer.lookup("ui:loadout_compDPS"), weapon.DPS(), ComponentUtils.WeaponDamage));
            }
            result.Add(new Stat(Localizer.lookup("ui:loadout_compRange"), weapon.MaxRange, ComponentUtils.WeaponRange));
            if (weapon.Crit != null)
            {
                addCritStats(weapon.Crit, result);
            }
        }
        if (!shieldStatsAdded)
        {
            // Without the absolute shield row, a shield addition on any component shows as a plain
            // delta.
            if (template.AbilityShieldAddition != 0)
            {
                result.Add(new Stat(Localizer.lookup("ui:loadout_abilityShieldAddition"), template.AbilityShieldAddition, ComponentUtils.AbilityShieldAddition, Stat.EType.Addition));
            }
        }
        if (template.AbilityAoEDamage != 0)
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityAoEDamage"), template.AbilityAoEDamage, ComponentUtils.AbilityAoEDamage));
        }
        if (interestingBonus(template.AbilityCooldownBonus))
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityCooldownBonus"), template.AbilityCooldownBonus, ComponentUtils.AbilityCooldownBonus, Stat.EType.LowPercent));
        }
        // These rows are skipped when the absolute damage figure above has already folded in the
        // bonus and the addition.
        if (!lineStatsAdded)
        {
            if (interestingBonus(template.AbilityDamageBonus))
            {
                result.Add(new Stat(Localizer.lookup("ui:loadout_abilityDamageBonus"), template.AbilityDamageBonus, ComponentUtils.AbilityDamageBonus, Stat.EType.HighPercent));
            }
            if (template.AbilityDamageAddition != 0)
            {
                result.Add(new Stat(Localizer.lookup("ui:loadout_abilityDamageAddition"), template.AbilityDamageAddition, ComponentUtils.AbilityDamageAddition, Stat.EType.Addition));
            }
        }
        if (template.AbilityMaxTargetsAddition != 0)
        {
            Stat stat = new Stat(Localizer.lookup("ui:loadout_abilityMaxTargetsAddition"), template.AbilityMaxTargetsAddition, ComponentUtils.AbilityMaxTargets, Stat.EType.Addition);
            // The row displays the delta, such as +2, but compares by the absolute total. Base 3
            // plus 2 stores a CompareValue of 5.
            stat.CompareValue = abilityTemplate.MaxTargets + template.AbilityMaxTargetsAddition;
            result.Add(stat);
        }
        if (template.AbilityDronesAddition != 0)
        {
            Stat stat = new Stat(Localizer.lookup("ui:loadout_abilityDronesAddition"), template.AbilityDronesAddition, ComponentUtils.AbilityDrones, Stat.EType.Addition);
            stat.CompareValue = abilityTemplate.NumItems + template.AbilityDronesAddition;
            result.Add(stat);
        }
        if (template.AbilityPauseTimeoutAddition != 0)
        {
            // This field has no Stat row. Logger.Bomb reports it and the method continues without
            // adding anything.
            Logger.Bomb("AbilityPauseTimeoutAddition not handled");
        }
        if (interestingBonus(template.AbilityPauseTimeoutBonus))
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityPauseTimeoutBonus"), template.AbilityPauseTimeoutBonus, ComponentUtils.AbilityPauseTimeoutBonus, Stat.EType.HighPercent));
        }
        if (template.AbilityShieldDecayAddition != 0)
        {
            // Decay rows append a colon to the localized label, matching the labels that name
            // returns for these slots.
            result.Add(new Stat(Localizer.lookup("ui:mechLoadout_abilityShieldDecay") + ":", template.AbilityShieldDecayAddition, ComponentUtils.AbilityShieldDecayAddition, Stat.EType.AdditionTime));
        }
        if (template.AbilityShieldDecayDelayAddition != 0)
        {
            result.Add(new Stat(Localizer.lookup("ui:mechLoadout_abilityShieldDecayDelay") + ":", template.AbilityShieldDecayDelayAddition, ComponentUtils.AbilityShieldDecayDelayAddition, Stat.EType.AdditionTime));
        }
        if (template.AbilityRadiusAddition != 0)
        {
            // The radius addition and radius bonus rows share one label and differ only in index
            // and format.
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityRadiusBonus"), template.AbilityRadiusAddition, ComponentUtils.AbilityAoEAddition, Stat.EType.Addition));
        }
        if (interestingBonus(template.AbilityRadiusBonus))
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityRadiusBonus"), template.AbilityRadiusBonus, ComponentUtils.AbilityAoEBonus, Stat.EType.HighPercent));
        }
        if (template.AbilityRangeAddition != 0)
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityRangeBonus"), template.AbilityRangeAddition, ComponentUtils.AbilityRangeAddition, Stat.EType.Addition));
        }
        if (interestingBonus(template.AbilitySpeedBonus))
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilitySpeedBonus"), template.AbilitySpeedBonus, ComponentUtils.AbilitySpeedBonus, Stat.EType.HighPercent));
        }
        if (interestingBonus(template.AbilityTargetingTimeBonus))
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityTargetingTimeBonus"), template.AbilityTargetingTimeBonus, ComponentUtils.AbilityTargetingTimeBonus, Stat.EType.HighPercent));
        }
        if (!advPauseTimoutStatsAdded)
        {
            if (interestingBonus(template.AbilityTimeoutMultiplier))
            {
                result.Add(new Stat(Localizer.lookup("ui:loadout_abilityTimeoutMultiplier"), template.AbilityTimeoutMultiplier, ComponentUtils.AbilityTimeoutBonus, Stat.EType.LowPercent));
            }
        }
        if (template.HealthAddition != 0)
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_healthAddition"), template.HealthAddition, ComponentUtils.HealthAddition, Stat.EType.Addition));
        }
        if (interestingBonus(template.LaserSpeedMultiplier))
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityLaserSpeedMultiplier"), template.LaserSpeedMultiplier, LaserSpeedBonus, Stat.EType.HighPercent));
        }
        if (template.SpeedAddition != 0)
        {
            // The displayed speed is converted with ClientSettings.MechSpeedConversion, but
            // CompareValue keeps raw MaxSpeed plus the addition. Comparisons divide one
            // CompareValue by another, so the same units are needed on both sides.
            Stat stat = new Stat(Localizer.lookup("ui:loadout_speedBonus"), template.SpeedAddition * ClientSettings.MechSpeedConversion, ComponentUtils.SpeedAddition, Stat.EType.Addition);
            stat.CompareValue = mech.Template.MaxSpeed + template.SpeedAddition;
            result.Add(stat);
        }
        // SpeedBonus has no Stat row here, although the string overload shows one.
        if (interestingBonus(template.SpeedBonus))
        {
            Logger.Bomb("SpeedBonus not handled");
        }
        if (template.WeaponRangeAddition != 0)
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_weaponRangeAddition"), template.WeaponRangeAddition, ComponentUtils.WeaponRangeAddition, Stat.EType.Addition));
        }
        if (template.WeaponDamageAddition != 0)
        {
            result.Add(new Stat(Localizer.lookup("ui:loadout_weaponDamageAddition"), template.WeaponDamageAddition, ComponentUtils.WeaponDamageAddition, Stat.EType.Addition));
        }
        if (template.AbilityLineDamageBonus != 0)
        {
            // The line bonus is a fraction added on top of base damage, shown as a percent.
            result.Add(new Stat(Localizer.lookup("ui:loadout_abilityLineDamageBonus"), template.AbilityLineDamageBonus, ComponentUtils.AbilityLineDamageBonus, Stat.EType.HighPercent));
        }
        if (template.AbilityWeapon != null)
        {
            WeaponTemplate abilityWeapon = WeaponTemplate.Templates[template.AbilityWeapon];
            if (abilityWeapon.Radius != 0f)
            {
                result.Add(new Stat(Localizer.lookup("ui:loadout_weaponRadius"), abilityWeapon.Radius, ComponentUtils.AbilityWeaponRadius));
            }
        }
        if (template.Modifiers != null)
        {
            Dictionary<string, float> vals;
            template.Modifiers.getUIStats(template, out vals);
            // Modifier rows take indices Anti01, Anti02 and upward in the order getUIStats returns
            // them. The indices stay within Anti01 to Anti04 only when at most four entries come
            // back.
            int index = Anti01;
            foreach (KeyValuePair<string, float> val in vals)
            {
                Stat stat = new Stat(Localizer.lookup(val.Key), val.Value, index++, Stat.EType.HighPercent);
                // Locale keeps the raw lookup key beside the translated Name for code that needs
                // the key.
                stat.Locale = val.Key;
                result.Add(stat);
            }
        }
        if (template.Armor != null)
        {
            ArmorTemplate armor = ArmorTemplate.Templates[template.Armor];
            // Armor rows show armor.displayValue() in HighPercent format, one row for body armor
            // and one for shield armor.
            result.Add(new Stat(Localizer.lookup(armor.Locale), armor.displayValue(), ComponentUtils.Armor, Stat.EType.HighPercent));
        }
        if (template.ShieldArmor != null)
        {
            ArmorTemplate armor = ArmorTemplate.Templates[template.ShieldArmor];
            result.Add(new Stat(Localizer.lookup(armor.Locale), armor.displayValue(), ComponentUtils.ShieldArmor, Stat.EType.HighPercent));
        }
        if (template is DronesComponentTemplate)
        {
            template = (template as DronesComponentTemplate).DronesTemplate;
            if (template.HealthAddition != 0)
            {
                // Drone rows read the additions from the drones sub-template, not from the
                // component itself.
                result.Add(new Stat(Localizer.lookup("ui", "loadout_droneHealthAddition"), template.HealthAddition, ComponentUtils.DroneHealthAddition, Stat.EType.Addition));
            }
            if (template.WeaponRangeAddition != 0)
            {
                result.Add(new Stat(Localizer.lookup("ui", "loadout_droneWeaponRangeAddition"), template.WeaponRangeAddition, ComponentUtils.DroneWeaponRangeAddition, Stat.EType.Addition));
            }
            if (template.WeaponDamageAddition != 0)
            {
                result.Add(new Stat(Localizer.lookup("ui", "loadout_droneWeaponDamageAddition"), template.WeaponDamageAddition, ComponentUtils.DroneWeaponDamageAddition, Stat.EType.Addition));
            }
        }
        if (template.Crit != null)
        {
            // addCritStats adds one row for each crit entry.
            addCritStats(template.Crit, result);
        }
        if (template is GoldComponentTemplate)
        {
            // Gold components add the rows of their linked GoldTemplate after their own. The
            // recursion ends at the first template that is not a GoldComponentTemplate.
            List<Stat> gold = getStats((template as GoldComponentTemplate).GoldTemplate, mech);
            result.AddRange(gold);
        }
        return result;
    }
    /// <summary>
    /// Adds one row per entry of the crit template, all under the WeaponCritical index. Each label
    /// substitutes that entry's multiplier, and each value is the entry's Percent.
    /// </summary>
    private static void addCritStats(string critId, List<Stat> stats)
    {
        CritTemplate crit = CritTemplate.Templates[critId];
        foreach (CritTemplate.Crit info in crit.Crits)
        {
            Stat stat = new Stat(Localizer.lookup(crit.Locale, Localizer.sub("mult", info.Multiplier.ToString())), info.Percent, ComponentUtils.WeaponCritical, Stat.EType.HighPercent);
            stat.Locale = crit.Locale;
            stats.Add(stat);
        }
    }
    /// <summary>
    /// String form of the tooltip that does not need a mech: labels and values are cleared and then
    /// filled in step, so position i in one list always pairs with position i in the other. There
    /// are no ability-specific absolute rows. Multipliers go through bonus and additions through
    /// getAsModifier.
    /// </summary>
    public static void getStats(ComponentTemplate template, List<string> labels, List<string> values)
    {
        labels.Clear();
        values.Clear();
        if (template.Weapon != null)
        {
            WeaponTemplate weapon = WeaponTemplate.Templates[template.Weapon];
            labels.Add(Localizer.lookup("ui:loadout_compDPS"));
            // Weapon DPS is rounded to a whole number here, while range is printed with its
            // default float formatting.
            values.Add(UnityEngine.Mathf.RoundToInt(weapon.DPS()).ToString());
            labels.Add(Localizer.lookup("ui:loadout_compRange"));
            values.Add(weapon.MaxRange.ToString());
        }
        if (interestingBonus(template.AbilityCooldownBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityCooldownBonus"));
            values.Add(bonus(template.AbilityCooldownBonus));
        }
        if (interestingBonus(template.AbilityDamageBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityDamageBonus"));
            values.Add(bonus(template.AbilityDamageBonus));
        }
        if (template.AbilityDamageAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityDamageAddition"));
            values.Add(getAsModifier(template.AbilityDamageAddition));
        }
        if (template.AbilityMaxTargetsAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityMaxTargetsAddition"));
            values.Add(getAsModifier(template.AbilityMaxTargetsAddition));
        }
        if (template.AbilityDronesAddition != 0)
        {
            labels.Add(Localizer.lookup("ui", "loadout_abilityDronesAddition"));
            values.Add(getAsModifier(template.AbilityDronesAddition));
        }
        // The pause-timeout addition is printed raw under the same label as the pause-timeout
        // bonus.
        if (template.AbilityPauseTimeoutAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityPauseTimeoutBonus"));
            values.Add(template.AbilityPauseTimeoutAddition.ToString());
        }
        if (interestingBonus(template.AbilityPauseTimeoutBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityPauseTimeoutBonus"));
            values.Add(bonus(template.AbilityPauseTimeoutBonus));
        }
        if (template.AbilityRadiusAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityRadiusBonus"));
            values.Add(getAsModifier(template.AbilityRadiusAddition));
        }
        if (interestingBonus(template.AbilityRadiusBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityRadiusBonus"));
            values.Add(bonus(template.AbilityRadiusBonus));
        }
        if (template.AbilityRangeAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityRangeBonus"));
            values.Add(getAsModifier(template.AbilityRangeAddition));
        }
        if (interestingBonus(template.AbilityRangeBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityRangeBonus"));
            values.Add(bonus(template.AbilityRangeBonus));
        }
        if (template.AbilityShieldAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityShieldAddition"));
            values.Add(getAsModifier(template.AbilityShieldAddition));
        }
        if (interestingBonus(template.AbilitySpeedBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilitySpeedBonus"));
            values.Add(bonus(template.AbilitySpeedBonus));
        }
        if (interestingBonus(template.AbilityTargetingTimeBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityTargetingTimeBonus"));
            values.Add(bonus(template.AbilityTargetingTimeBonus));
        }
        if (interestingBonus(template.AbilityTimeoutMultiplier))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityTimeoutMultiplier"));
            values.Add(bonus(template.AbilityTimeoutMultiplier));
        }
        if (template.HealthAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_healthAddition"));
            values.Add(getAsModifier(template.HealthAddition));
        }
        if (interestingBonus(template.HealthBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_healthBonus"));
            values.Add(bonus(template.HealthBonus));
        }
        if (interestingBonus(template.LaserSpeedMultiplier))
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityLaserSpeedMultiplier"));
            values.Add(bonus(template.LaserSpeedMultiplier));
        }
        if (template.SpeedAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_speedBonus"));
            // Speed is converted with the same factor as in the Stat overload before it gets its
            // sign.
            values.Add(getAsModifier(template.SpeedAddition * ClientSettings.MechSpeedConversion));
        }
        if (interestingBonus(template.SpeedBonus))
        {
            labels.Add(Localizer.lookup("ui:loadout_speedBonus"));
            values.Add(bonus(template.SpeedBonus));
        }
        if (template.WeaponRangeAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_weaponRangeAddition"));
            values.Add(template.WeaponRangeAddition.ToString());
        }
        if (template.WeaponDamageAddition != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_weaponDamageAddition"));
            values.Add(template.WeaponDamageAddition.ToString());
        }
        if (template.AbilityLineDamageBonus != 0)
        {
            labels.Add(Localizer.lookup("ui:loadout_abilityLineDamageBonus"));
            values.Add(bonus(template.AbilityLineDamageBonus));
        }
        if (template.AbilityWeapon != null)
        {
            WeaponTemplate abilityWeapon = WeaponTemplate.Templates[template.AbilityWeapon];
            if (abilityWeapon.Radius != 0f)
            {
                labels.Add(Localizer.lookup("ui:loadout_weaponRadius"));
                values.Add(abilityWeapon.Radius.ToString());
            }
        }
        if (template.Modifiers != null)
        {
            Dictionary<string, float> vals;
            template.Modifiers.getUIStats(template, out vals);
            foreach (KeyValuePair<string, float> val in vals)
            {
                labels.Add(Localizer.lookup(val.Key));
                // Modifier values are multipliers, so 1.25 shows as 125.
                values.Add(bonus(val.Value));
            }
        }
        if (template.Armor != null)
        {
            ArmorTemplate armor = ArmorTemplate.Templates[template.Armor];
            labels.Add(Localizer.lookup(armor.Locale));
            values.Add(bonus(armor.displayValue()));
        }
        if (template.ShieldArmor != null)
        {
            ArmorTemplate armor = ArmorTemplate.Templates[template.ShieldArmor];
            labels.Add(Localizer.lookup(armor.Locale));
            values.Add(bonus(armor.displayValue()));
        }
        if (template is DronesComponentTemplate)
        {
            template = (template as DronesComponentTemplate).DronesTemplate;
            if (template.HealthAddition != 0)
            {
                labels.Add(Localizer.lookup("ui", "loadout_droneHealthAddition"));
                values.Add(getAsModifier(template.HealthAddition));
            }
            if (template.WeaponRangeAddition != 0)
            {
                labels.Add(Localizer.lookup("ui", "loadout_droneWeaponRangeAddition"));
                values.Add(getAsModifier(template.WeaponRangeAddition));
            }
            if (template.WeaponDamageAddition != 0)
            {
                labels.Add(Localizer.lookup("ui", "loadout_droneWeaponDamageAddition"));
                values.Add(getAsModifier(template.WeaponDamageAddition));
            }
        }
        if (template is GoldComponentTemplate)
        {
            // The recursive call clears the lists it is given, so it fills fresh lists that are
            // appended afterwards. Passing labels and values directly would wipe out the rows
            // already built.
            List<string> goldLabels = new List<string>();
            List<string> goldValues = new List<string>();
            getStats((template as GoldComponentTemplate).GoldTemplate, goldLabels, goldValues);
            labels.AddRange(goldLabels);
            values.AddRange(goldValues);
        }
    }
    /// <summary>
    /// Zero and positive values get the plus text, so 0 would show with a plus. Negative values
    /// print with their own minus sign.
    /// </summary>
    private static string getAsModifier(float val)
    {
        if (val >= 0)
        {
            return Localizer.lookup("ui", "genericPlus", Localizer.sub("value", val.ToString()));
        }
        else
        {
            return val.ToString();
        }
    }
    #endregion
    #region TARGETING STATS
    /// <summary>
    /// Folds one template into a slot array that must start from baseValues: a multiplicative slot
    /// left at 0 would stay 0. Additions are summed and multipliers multiplied, with values of 0 or
    /// 1 skipped. The weapon range and damage slots are overwritten rather than accumulated.
    /// </summary>
    public static void stats(Mech mech, ComponentTemplate template, float[] values)
    {
        if (interestingBonus(template.AbilityCooldownBonus))
        {
            values[AbilityCooldownBonus] *= template.AbilityCooldownBonus;
        }
        if (interestingBonus(template.AbilityDamageBonus))
        {
            values[AbilityDamageBonus] *= template.AbilityDamageBonus;
        }
        if (template.AbilityDamageAddition != 0f)
        {
            values[AbilityDamageAddition] += template.AbilityDamageAddition;
        }
        if (template.AbilityMaxTargetsAddition != 0)
        {
            values[AbilityMaxTargets] += template.AbilityMaxTargetsAddition;
        }
        if (template.AbilityDronesAddition != 0)
        {
            values[AbilityDrones] += template.AbilityDronesAddition;
        }
        if (interestingBonus(template.AbilityPauseTimeoutBonus))
        {
            values[AbilityPauseTimeoutBonus] *= template.AbilityPauseTimeoutBonus;
        }
        if (interestingBonus(template.AbilityRadiusBonus))
        {
            values[AbilityAoEBonus] *= template.AbilityRadiusBonus;
        }
        if (template.AbilityRadiusAddition != 0)
        {
            values[AbilityAoEAddition] += template.AbilityRadiusAddition;
        }
        if (template.AbilityRangeAddition != 0f)
        {
            values[AbilityRangeAddition] += template.AbilityRangeAddition;
        }
        if (template.AbilityShieldAddition != 0f)
        {
            values[AbilityShieldAddition] += template.AbilityShieldAddition;
        }
        if (template.AbilityShieldDecayAddition != 0)
        {
            values[AbilityShieldDecayAddition] += template.AbilityShieldDecayAddition;
        }
        if (template.AbilityShieldDecayDelayAddition != 0)
        {
            values[AbilityShieldDecayDelayAddition] += template.AbilityShieldDecayDelayAddition;
        }
        if (interestingBonus(template.AbilitySpeedBonus))
        {
            values[AbilitySpeedBonus] *= template.AbilitySpeedBonus;
        }
        if (interestingBonus(template.AbilityTimeoutMultiplier))
        {
            values[AbilityTimeoutBonus] *= template.AbilityTimeoutMultiplier;
        }
        if (template.HealthAddition != 0f)
        {
            values[HealthAddition] += template.HealthAddition;
        }
        if (interestingBonus(template.HealthBonus))
        {
            values[HealthBonus] *= template.HealthBonus;
        }
        if (template.SpeedAddition != 0f)
        {
            values[SpeedAddition] += template.SpeedAddition;
        }
        // The line bonus is summed, but the check uses interestingBonus, so a bonus of exactly 1
        // is not added here.
        if (interestingBonus(template.AbilityLineDamageBonus))
        {
            values[AbilityLineDamageBonus] += template.AbilityLineDamageBonus;
        }
        if (template.Weapon != null)
        {
            WeaponTemplate weapon = WeaponTemplate.Templates[template.Weapon];
            // Assigned, not added: the last template processed that has a weapon sets the range
            // and damage slots.
            values[WeaponRange] = weapon.MaxRange;
            values[WeaponDamage] = weapon.DPS();
        }
        if (template.AbilityWeapon != null)
        {
            WeaponTemplate abilityWeapon = WeaponTemplate.Templates[template.AbilityWeapon];
            if (abilityWeapon.Radius != 0f)
            {
                values[AbilityWeaponRadius] += abilityWeapon.Radius;
            }
            // Weapon damage against the mech's ability damage gives a relative bonus: 60 against
            // 50 multiplies the slot by 1.2. A zero ability damage makes the ratio infinite under
            // float rules.
            float w_dmg = abilityWeapon.Damage;
            float mech_dmg = mech.abilityDamage();
            float dmg_bonus = w_dmg / mech_dmg;
            if (dmg_bonus == 1)
            {
                // A ratio of exactly 1 is replaced with a value just below it, so the slot is
                // never multiplied by exactly 1 here.
                dmg_bonus = 0.9999999f;
            }
            values[AbilityDamageBonus] *= dmg_bonus;
        }
        if (template.Armor != null)
        {
            ArmorTemplate armor = ArmorTemplate.Templates[template.Armor];
            // Armor slots start at 1 in baseValues and are multiplied by the armor's displayed
            // value.
            values[Armor] *= armor.displayValue();
        }
        if (template.ShieldArmor != null)
        {
            ArmorTemplate armor = ArmorTemplate.Templates[template.ShieldArmor];
            values[ShieldArmor] *= armor.displayValue();
        }
        if (template.Modifiers != null)
        {
            Dictionary<string, float> vals;
            template.Modifiers.getUIStats(template, out vals);
            foreach (KeyValuePair<string, float> val in vals)
            {
                // ComponentStatIndices maps each modifier key to its slot. A key missing from that
                // map fails at this lookup.
                values[Modifiers.ComponentStatIndices[val.Key]] *= val.Value;
            }
        }
        if (template is DronesComponentTemplate)
        {
            // Only health, range and damage additions from the drones sub-template are
            // accumulated.
            ComponentTemplate dronesTemplate = (template as DronesComponentTemplate).DronesTemplate;
            if (dronesTemplate.HealthAddition != 0)
            {
                values[DroneHealthAddition] += dronesTemplate.HealthAddition;
            }
            if (dronesTemplate.WeaponRangeAddition != 0)
            {
                values[DroneWeaponRangeAddition] += dronesTemplate.WeaponRangeAddition;
            }
            if (dronesTemplate.WeaponDamageAddition != 0)
            {
                values[DroneWeaponDamageAddition] += dronesTemplate.WeaponDamageAddition;
            }
        }
        if (template.WeaponDamageAddition != 0f)
        {
            values[WeaponDamageAddition] += template.WeaponDamageAddition;
        }
        if (template is GoldComponentTemplate)
        {
            // Gold components also apply their GoldTemplate to the same array, so its changes
            // stack on the component's own.
            stats(mech, (template as GoldComponentTemplate).GoldTemplate, values);
        }
    }
    /// <summary>
    /// Turns an accumulated slot into the absolute figure a player sees by combining it with the
    /// mech's base template, its special ability or the ability's drone template. Indices that no
    /// branch matches return 9999f, including AbilityTargetingTimeBonus, AbilityAoEDamage,
    /// LaserSpeedBonus, WeaponRangeAddition and WeaponCritical.
    /// </summary>
    public static float value(Mech mech, int index, float[] values)
    {
        SpecialAbilityTemplate abilityTemplate = SpecialAbilityTemplate.getTemplate(mech.Template.SpecialAbility);
        ShieldSpecialAbilityTemplate shieldTemplate = abilityTemplate as ShieldSpecialAbilityTemplate;
        // Both health slots give the same total, base plus additions times the bonus product: 100
        // plus 20 times 1.1 gives 132. A zero bonus slot is skipped rather than zeroing the
        // health.
        if (index == ComponentUtils.HealthAddition || index == ComponentUtils.HealthBonus)
        {
            float result = mech.Template.BaseHealth;
            result += values[ComponentUtils.HealthAddition];
            if (values[ComponentUtils.HealthBonus] != 0)
            {
                result *= values[ComponentUtils.HealthBonus];
            }
            return result;
        }
        else if (index == ComponentUtils.DroneHealthAddition)
        {
            // Drone figures come from the enemy template named by the ability's Template field.
            EnemyTemplate enemyTemplate = EnemyTemplate.Templates[abilityTemplate.Template];
            float result = enemyTemplate.BaseHealth;
            result += values[ComponentUtils.DroneHealthAddition];
            return result;
        }
        else if (index == ComponentUtils.DroneWeaponRangeAddition)
        {
            EnemyTemplate enemyTemplate = EnemyTemplate.Templates[abilityTemplate.Template];
            WeaponTemplate weaponTemplate = WeaponTemplate.Templates[enemyTemplate.Weapon];
            float result = weaponTemplate.MaxRange;
            result += values[ComponentUtils.DroneWeaponRangeAddition];
            return result;
        }
        switch (index)
        {
            case ComponentUtils.SpeedAddition:
                {
                    // The speed addition is added in raw units before the conversion is applied.
                    return (mech.Template.MaxSpeed + values[index]) * ClientSettings.MechSpeedConversion;
                }
            case ComponentUtils.AbilityRangeAddition:
                {
                    return abilityTemplate.MaxRange + values[index];
                }
            case ComponentUtils.AbilityCooldownBonus:
                {
                    return abilityTemplate.Cooldown * values[index];
                }
            case ComponentUtils.AbilityDamageBonus:
                {
                    // Both damage slots return the same combined figure, DPS with the addition
                    // applied, times the bonus product, so changing either slot changes the same
                    // number.
                    return abilityTemplate.DPS(values[AbilityDamageAddition], 0) * values[AbilityDamageBonus];
                }
            case ComponentUtils.AbilityDamageAddition:
                {
                    return abilityTemplate.DPS(values[AbilityDamageAddition], 0) * values[AbilityDamageBonus];
                }
            case ComponentUtils.AbilityTimeoutBonus:
                {
                    // Abilities with a laser speed scale their Timeout. All others scale
                    // TargetingTimeout.
                    if (abilityTemplate.LaserSpeed != 0f)
                    {
                        return abilityTemplate.Timeout * values[index];
                    }
                    else
                    {
                        return abilityTemplate.TargetingTimeout * values[index];
                    }
                }
            case ComponentUtils.AbilityDrones:
                {
                    return abilityTemplate.NumItems + values[index];
                }
            case ComponentUtils.AbilityMaxTargets:
                {
                    return abilityTemplate.MaxTargets + values[index];
                }
            case ComponentUtils.AbilityAoEBonus:
                {
                    // Both area slots give (radius plus addition) times bonus. A radius of 4, an
                    // addition of 1 and a bonus of 1.2 give 6.
                    return (abilityTemplate.AOERadius + values[AbilityAoEAddition]) * values[AbilityAoEBonus];
                }
            case ComponentUtils.AbilityAoEAddition:
                {
                    return (abilityTemplate.AOERadius + values[AbilityAoEAddition]) * values[AbilityAoEBonus];
                }
            case ComponentUtils.AbilitySpeedBonus:
                {
                    return abilityTemplate.Speed * values[index];
                }
            // Weapon slots already hold absolute numbers set by stats, so they are returned as
            // they are.
            case ComponentUtils.WeaponRange:
                {
                    return values[index];
                }
            case ComponentUtils.WeaponDamage:
                {
                    return values[index];
                }
            case ComponentUtils.WeaponDamageAddition:
                {
                    return values[index];
                }
            case ComponentUtils.AbilityWeaponRadius:
                {
                    return values[index];
                }
            case ComponentUtils.AbilityPauseTimeoutBonus:
                {
                    return values[index];
                }
            case ComponentUtils.AbilityShieldAddition:
                {
                    // The shield cases read shieldTemplate, which is null unless the mech's
                    // ability template is a ShieldSpecialAbilityTemplate. They therefore only work
                    // for shield-ability mechs.
                    return shieldTemplate.HitPoints + values[index];
                }
            case ComponentUtils.AbilityShieldDecayAddition:
                {
                    return shieldTemplate.Decay + values[index];
                }
            case ComponentUtils.AbilityShieldDecayDelayAddition:
                {
                    return shieldTemplate.DecayDelay + values[index];
                }
            case ComponentUtils.DroneHealthAddition:
                {
                    return values[index];
                }
            case ComponentUtils.DroneWeaponRangeAddition:
                {
                    return values[index];
                }
            case ComponentUtils.DroneWeaponDamageAddition:
                {
                    float result;
                    SpecialAbilityTemplate at = abilityTemplate;
                    EnemyTemplate et = EnemyTemplate.Templates[at.Template];
                    WeaponTemplate wt = WeaponTemplate.getTemplate(et.Weapon);
                    // Drone damage comes from the drone weapon's DPS with the accumulated damage
                    // addition passed in.
                    result = wt.DPS(1f, values[index]);
                    return result;
                }
            case ComponentUtils.AbilityLineDamageBonus:
                {
                    // The summed line bonus scales the ability's base DPS: 50 times 0.3 gives 15.
                    return abilityTemplate.DPS(0, 0) * values[index];
                }
            case ComponentUtils.Anti01:
            case ComponentUtils.Anti02:
            case ComponentUtils.Anti03:
            case ComponentUtils.Anti04:
                {
                    return values[index];
                }
            case ComponentUtils.Armor:
            case ComponentUtils.ShieldArmor:
                {
                    return values[index];
                }
        }
        return 9999f;
    }
    /// <summary>
    /// Returns the localized label for a slot index. The two templates are used only for the armor
    /// slots, and the candidate template takes priority over the equipped one. The area bonus and
    /// area addition slots share one label.
    /// </summary>
    public static string name(int index, ComponentTemplate equipped, ComponentTemplate template)
    {
        switch (index)
        {
            case ComponentUtils.HealthAddition:
                {
                    return Localizer.lookup("ui:loadout_healthAddition");
                }
            case ComponentUtils.SpeedAddition:
                {
                    return Localizer.lookup("ui:loadout_speedBonus");
                }
            case ComponentUtils.AbilityRangeAddition:
                {
                    return Localizer.lookup("ui:loadout_abilityRangeBonus");
                }
            case ComponentUtils.AbilityCooldownBonus:
                {
                    return Localizer.lookup("ui:loadout_abilityCooldownBonus");
                }
            case ComponentUtils.AbilityDamageBonus:
                {
                    return Localizer.lookup("ui:loadout_abilityDamageBonus");
                }
            case ComponentUtils.AbilityDamageAddition:
                {
                    return Localizer.lookup("ui:loadout_abilityDamageAddition");
                }
            case ComponentUtils.AbilityTimeoutBonus:
                {
                    return Localizer.lookup("ui:loadout_abilityTimeoutMultiplier");
                }
            case ComponentUtils.AbilityDrones:
                {
                    return Localizer.lookup("ui", "loadout_abilityDronesAddition");
                }
            case ComponentUtils.AbilityMaxTargets:
                {
                    return Localizer.lookup("ui:loadout_abilityMaxTargetsAddition");
                }
            case ComponentUtils.AbilityAoEBonus:
                {
                    return Localizer.lookup("ui:loadout_abilityRadiusBonus");
                }
            case ComponentUtils.AbilityAoEAddition:
                {
                    return Localizer.lookup("ui:loadout_abilityRadiusBonus");
                }
            case ComponentUtils.AbilitySpeedBonus:
                {
                    return Localizer.lookup("ui:loadout_abilitySpeedBonus");
                }
            case ComponentUtils.HealthBonus:
                {
                    return Localizer.lookup("ui:loadout_healthBonus");
                }
            case ComponentUtils.WeaponRange:
                {
                    return Localizer.lookup("ui:loadout_maxRange");
                }
            case ComponentUtils.WeaponDamage:
                {
                    return Localizer.lookup("ui:loadout_damage");
                }
            case ComponentUtils.WeaponDamageAddition:
                {
                    return Localizer.lookup("ui:loadout_weaponDamageAddition");
                }
            case ComponentUtils.AbilityWeaponRadius:
                {
                    return Localizer.lookup("ui:loadout_weaponRadius");
                }
            case ComponentUtils.AbilityPauseTimeoutBonus:
                {
                    return Localizer.lookup("ui:loadout_pauseTimeout");
                }
            case ComponentUtils.AbilityShieldAddition:
                {
                    return Localizer.lookup("ui:loadout_shield");
                }
            case ComponentUtils.AbilityShieldDecayAddition:
                {
                    return Localizer.lookup("ui:mechLoadout_abilityShieldDecay") + ":";
                }
            case ComponentUtils.AbilityShieldDecayDelayAddition:
                {
                    return Localizer.lookup("ui:mechLoadout_abilityShieldDecayDelay") + ":";
                }
            case ComponentUtils.DroneHealthAddition:
                {
                    return Localizer.lookup("ui:loadout_droneHealthAddition");
                }
            case ComponentUtils.DroneWeaponRangeAddition:
                {
                    return Localizer.lookup("ui:loadout_droneWeaponRangeAddition");
                }
            case ComponentUtils.DroneWeaponDamageAddition:
                {
                    return Localizer.lookup("ui:loadout_droneWeaponDamageAddition");
                }
            case ComponentUtils.AbilityLineDamageBonus:
                {
                    return Localizer.lookup("ui:loadout_abilityLineDamageBonus");
                }
            case ComponentUtils.Anti01:
            case ComponentUtils.Anti02:
            case ComponentUtils.Anti03:
            case ComponentUtils.Anti04:
                {
                    // Modifier slots get their label key from Modifiers.getLocaleFromIndex rather
                    // than a fixed string.
                    return Localizer.lookup(Modifiers.getLocaleFromIndex(index));
                }
            case ComponentUtils.Armor:
                {
                    if (template.Armor != null)
                    {
                        return Localizer.lookup(ArmorTemplate.Templates[template.Armor].Locale);
                    }
                    else if (equipped.Armor != null)
                    {
                        return Localizer.lookup(ArmorTemplate.Templates[equipped.Armor].Locale);
                    }
                    // When neither template has armor the switch breaks out and the index is
                    // returned as text.
                    break;
                }
            case ComponentUtils.ShieldArmor:
                {
                    if (template.ShieldArmor != null)
                    {
                        return Localizer.lookup(ArmorTemplate.Templates[template.ShieldArmor].Locale);
                    }
                    else if (equipped.ShieldArmor != null)
                    {
                        return Localizer.lookup(ArmorTemplate.Templates[equipped.ShieldArmor].Locale);
                    }
                    break;
                }
        }
        // Any index without a label, such as 13, comes back as its number in string form, for
        // example "13".
        return index.ToString();
    }
    /// <summary>
    /// Marks slots where a smaller value is the better one: cooldown, timeout and the two armor
    /// slots.
    /// </summary>
    public static bool lowerIsBetter(int index)
    {
        return index == ComponentUtils.AbilityCooldownBonus || index == ComponentUtils.Armor
            || index == ComponentUtils.ShieldArmor || index == ComponentUtils.AbilityTimeoutBonus;
    }
    /// <summary>
    /// The modifier and armor slots hold multipliers, so they display as percentages.
    /// </summary>
    public static bool valueIsPercent(int index)
    {
        return (index >= Anti01 && index <= Anti04) || index == ComponentUtils.Armor
            || index == ComponentUtils.ShieldArmor;
    }
    /// <summary>
    /// Maps a slot to an icon name. Every index without its own group, including the damage slots,
    /// falls through to ic_Offense.
    /// </summary>
    public static string getIcon(int index)
    {
        if (index == SpeedAddition || index == AbilitySpeedBonus)
        {
            return "ic_Speed";
        }
        else if (index == ComponentUtils.HealthAddition || index == ComponentUtils.HealthBonus
            || index == ComponentUtils.DroneHealthAddition)
        {
            return "ic_Defense";
        }
        else if (index == ComponentUtils.AbilityRangeAddition || index == ComponentUtils.WeaponRange
            || index == ComponentUtils.DroneWeaponRangeAddition)
        {
            return "ic_Range";
        }
        else if (index == ComponentUtils.AbilityCooldownBonus || index == ComponentUtils.AbilityPauseTimeoutBonus 
            || index == ComponentUtils.AbilityTimeoutBonus || index == ComponentUtils.AbilityShieldDecayAddition 
            || index == ComponentUtils.AbilityShieldDecayDelayAddition)
        {
            return "ic_Timer";
        }
        else if (index == ComponentUtils.AbilityDrones)
        {
            return "ic_Drones";
        }
        else if (index == ComponentUtils.AbilityShieldAddition || index == ComponentUtils.ShieldArmor)
        {
            return "ic_Shield";
        }
        else if (index == ComponentUtils.AbilityAoEBonus || index == ComponentUtils.AbilityAoEAddition)
        {
            return "ic_Special";
        }
        else if (index == ComponentUtils.AbilityMaxTargets)
        {
            return "ic_Ability";
        }
        else
        {
            return "ic_Offense";
        }
    }
    #endregion
    #region STRATEGY UTILITIES
    /// <summary>
    /// Fills slots with the largest values found across templates, for scaling comparisons. Slots
    /// not assigned here keep whatever the array already held, because nothing is cleared first.
    /// </summary>
    public static void maxStats(float[] values)
    {
        values[HealthAddition] = ComponentTemplate.getMaxStat("HealthAddition");
        values[SpeedAddition] = ComponentTemplate.getMaxStat("SpeedAddition");
        values[AbilityRangeAddition] = ComponentTemplate.getMaxStat("AbilityRangeAddition");
        values[AbilityCooldownBonus] = ComponentTemplate.getMaxStat("AbilityCooldownBonus");
        values[AbilityDamageBonus] = ComponentTemplate.getMaxStat("AbilityDamageBonus");
        values[AbilityDamageAddition] = ComponentTemplate.getMaxStat("AbilityDamageAddition");
        // The timeout slot reads the template field stored under the name
        // AbilityTimeoutMultiplier.
        values[AbilityTimeoutBonus] = ComponentTemplate.getMaxStat("AbilityTimeoutMultiplier");
        values[AbilityMaxTargets] = ComponentTemplate.getMaxStat("AbilityMaxTargetsAddition");
        values[AbilityDrones] = ComponentTemplate.getMaxStat("AbilityDronesAddition");
        values[AbilityAoEBonus] = ComponentTemplate.getMaxStat("AbilityRadiusBonus");
        values[AbilityAoEAddition] = ComponentTemplate.getMaxStat("AbilityRadiusAddition");
        values[AbilitySpeedBonus] = ComponentTemplate.getMaxStat("AbilitySpeedBonus");
        values[HealthBonus] = ComponentTemplate.getMaxStat("HealthBonus");
        values[WeaponRange] = WeaponTemplate.MaxStats["MaxRange"];
        values[WeaponDamage] = WeaponTemplate.MaxStats["DPS"];
        values[AbilityWeaponRadius] = ComponentTemplate.getMaxStat("AbilityWeaponRadius");
        values[AbilityPauseTimeoutBonus] = ComponentTemplate.getMaxStat("AbilityPauseTimeoutBonus");
        values[AbilityShieldAddition] = ComponentTemplate.getMaxStat("AbilityShieldAddition");
        values[AbilityLineDamageBonus] = ComponentTemplate.getMaxStat("AbilityLineDamageBonus");

        // The modifier slots are set to a fixed constant rather than read from templates.
        for (int i = Anti01; i <= Anti04; ++i)
        {
            values[i] = 1.75f;
        }
        // Drone health passes the "dr" argument to getMaxStat. Drone range and damage reuse the
        // general weapon maxima.
        values[DroneHealthAddition] = ComponentTemplate.getMaxStat("HealthAddition", "dr");
        values[DroneWeaponRangeAddition] = WeaponTemplate.MaxStats["MaxRange"];
        values[DroneWeaponDamageAddition] = WeaponTemplate.MaxStats["DPS"];
    }
    /// <summary>
    /// Creates the zeroed slot array and sets every multiplicative slot to 1, so that the stats
    /// methods can multiply into it. Additive slots, the line bonus among them, start at 0.
    /// </summary>
    public static float[] baseValues()
    {
        float[] result = new float[ComponentUtils.Max];
        result[AbilityCooldownBonus] = 1;
        result[AbilityDamageBonus] = 1;
        result[AbilityTimeoutBonus] = 1;
        result[AbilityAoEBonus] = 1;
        result[AbilitySpeedBonus] = 1;
        result[HealthBonus] = 1;
        result[AbilityPauseTimeoutBonus] = 1;
        result[Armor] = 1;
        result[ShieldArmor] = 1;
        for (int i = Anti01; i <= Anti04; ++i)
        {
            result[i] = 1;
        }
        return result;
    }
    /// <summary>
    /// Accumulates a whole loadout into an array from baseValues. Additions are summed even when
    /// zero, and multipliers are skipped only at 0. Weapon, armor, modifier and drone-range slots
    /// are not touched here.
    /// </summary>
    public static void stats(Mech mech, MechData mechData, float[] values)
    {
        // HealthBonus is the only slot checked for being set up. An array whose HealthBonus has
        // already been scaled by an earlier pass also triggers the report, and processing
        // continues afterwards.
        if (values[HealthBonus] != 1)
        {
            Logger.Bomb("values not initialised");
        }
        Dictionary<string, object> loadout = mechData.getLoadout(mech.Id);
        if (loadout != null)
        {
            foreach (KeyValuePair<string, object> kgp in loadout)
            {
                ComponentTemplate template = ComponentTemplate.getComponentTemplate(kgp.Value.ToString());
                values[HealthAddition] += template.HealthAddition;
                values[SpeedAddition] += template.SpeedAddition;
                values[AbilityRangeAddition] += template.AbilityRangeAddition;
                values[AbilityMaxTargets] += template.AbilityMaxTargetsAddition;
                values[AbilityDrones] += template.AbilityDronesAddition;
                values[AbilityShieldAddition] += template.AbilityShieldAddition;
                values[AbilityShieldDecayAddition] += template.AbilityShieldDecayAddition;
                values[AbilityShieldDecayDelayAddition] += template.AbilityShieldDecayDelayAddition;
                if (template.AbilityCooldownBonus != 0)
                {
                    values[AbilityCooldownBonus] *= template.AbilityCooldownBonus;
                }
                if (template.AbilityDamageBonus != 0)
                {
                    values[AbilityDamageBonus] *= template.AbilityDamageBonus;
                }
                if (template.AbilityDamageAddition != 0)
                {
                    values[AbilityDamageAddition] += template.AbilityDamageAddition;
                }
                if (template.AbilityTimeoutMultiplier != 0)
                {
                    values[AbilityTimeoutBonus] *= template.AbilityTimeoutMultiplier;
                }
                if (template.AbilityRadiusBonus != 0)
                {
                    values[AbilityAoEBonus] *= template.AbilityRadiusBonus;
                }
                if (template.AbilityRadiusAddition != 0)
                {
                    values[AbilityAoEAddition] += template.AbilityRadiusAddition;
                }
                if (template.AbilitySpeedBonus != 0)
                {
                    values[AbilitySpeedBonus] *= template.AbilitySpeedBonus;
                }
                if (template.HealthBonus != 0)
                {
                    values[HealthBonus] *= template.HealthBonus;
                }
                if (template.AbilityPauseTimeoutBonus != 0)
                {
                    values[AbilityPauseTimeoutBonus] *= template.AbilityPauseTimeoutBonus;
                }
                if (template.AbilityLineDamageBonus != 0)
                {
                    values[AbilityLineDamageBonus] += template.AbilityLineDamageBonus;
                }
                if (template.AbilityWeapon != null)
                {
                    WeaponTemplate abilityWeapon = WeaponTemplate.Templates[template.AbilityWeapon];
                    float w_dmg = abilityWeapon.Damage;
                    float mech_dmg = mech.abilityDamage();
                    // The damage addition gathered so far is added to both weapon and mech damage
                    // before taking the ratio, so the result depends on loadout order. A weapon of
                    // 60 against 50 gives 1.2 with no prior additions, but 70 against 60, about
                    // 1.167, after an addition of 10.
                    float adr = values[ComponentUtils.AbilityDamageAddition];
                    w_dmg += adr;
                    mech_dmg += adr;
                    values[AbilityDamageBonus] *= w_dmg / mech_dmg;
                }
                if (template is DronesComponentTemplate)
                {
                    // Drone components add the damage and health additions of their drones
                    // sub-template.
                    values[DroneWeaponDamageAddition] += (template as DronesComponentTemplate)
                        .DronesTemplate.WeaponDamageAddition;
                    values[DroneHealthAddition] += (template as DronesComponentTemplate)
                        .DronesTemplate.HealthAddition;
                }
            }
        }
    }
    #endregion
}
}
