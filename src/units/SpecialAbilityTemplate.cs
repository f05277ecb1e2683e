/*
 * Loads ability tuning from the "specialAbilities" config section into a static registry keyed by
 * ability name. Init picks the Blink, Shield or plain template class from marker keys, lets the
 * virtual init read the fields, and records each entry's Base name. After every entry exists,
 * fillBases passes each base and its derived template to UnityUtils.copyFromBase, so a base may
 * appear anywhere in the config. Templates also compute per-target damage multipliers and DPS, act
 * as speed modifiers, and apply a LUT index to a mech object.
 */
using System;
using System.Collections.Generic;
using combat;
using utils;
using settings;
using UnityEngine;

namespace units
{
	public class SpecialAbilityTemplate : SettingsReader, ISpeedModifier
	{	
		/// <summary>
		/// Filled by Init; SpecialAbility indexes it directly, so Init must run before any ability
		/// is built.
		/// </summary>
		public static Dictionary<string, SpecialAbilityTemplate> Templates = new Dictionary<string, SpecialAbilityTemplate>(32);
		
		public Modifiers Modifiers;
		public string Tip;
		public float MaxRange;
		public float AdditionalRange;
		/// <summary>
		/// Read only through getDamage and DPS.
		/// </summary>
		private float Damage;
		public float Cooldown;
        // lock target X seconds before casting time
        public float TargetingTimeout = 1.5f;
		public float PauseTimeout = 0.5f;
        // after the ability is done sending flies, wait for this long and then destruct unit
        public float FinalPauseTimeout = 0.5f;
        // kill depth multipliers
        public float OverkillDamageMultiplier;
        public float OverkillCooldownMultiplier;
        // AOE damage radius
        public float AOERadius;
        // speed of moving objects
        public float Speed;
        public float PickRadius;
        public float LaserSpeed;
        public float Timeout;
        /// <summary>
        /// Exposed through Modifier for ISpeedModifier; zero makes SpecialAbility skip the speed
        /// change.
        /// </summary>
        public float SpeedMultiplier;
        public float LOSBlockAngle;
		public int MaxTargets;
        public int NumItems;
        public int NumLasers;
        public int LUTIndex;
		public string Base;
        public string Template;
        public string Bone;
        public string Icon;
        public string PortraitIcon;
        public string PortraitBackground;
        public string LockSFX;
        /// <summary>
        /// Resolved from WeaponTemplate.Templates in init, so weapons must be loaded before
        /// abilities.
        /// </summary>
        private WeaponTemplate Weapon;
        public bool DynamicCooldown;
        public bool TargetLock;
        public bool StallAI;
        public bool DontTriggerSpawners;
        public bool BlockedByWalls;

		/// <summary>
		/// Maps derived name to base name only during Init; fillBases clears it.
		/// </summary>
		private static Dictionary<string, string> Bases = null;
		
		public SpecialAbilityTemplate() {}
		
		public static void Init(Dictionary<string, object> config)
		{
			if (!config.ContainsKey("specialAbilities"))
				Logger.Crash("config does not contain special ability data");
			Bases = new Dictionary<string, string>(32);

			var src = (Dictionary<string, object>)config["specialAbilities"];
			foreach (var _s in src)
			{
				var s = (KeyValuePair<string, object>)_s;
				var t = (Dictionary<string, object>)s.Value;
				SpecialAbilityTemplate template;
				// Blink is tested first, so an entry with both Blink and Shield becomes a Blink
				// template.
				if (t.ContainsKey("Blink"))
				{
					template = new BlinkSpecialAbilityTemplate();
				}
				else if (t.ContainsKey("Shield"))
				{
					template = new ShieldSpecialAbilityTemplate();
				}
				else
				{
					template = new SpecialAbilityTemplate();
				}

				// The entry's own values are read first; base copying happens later in fillBases.
				template.init(t);
				if (t.ContainsKey("Base"))
					Bases[s.Key] = t["Base"].ToString();
				// A repeated name replaces the earlier template.
				Templates[s.Key] = template;
			}
			fillBases();
		}
		
		public static SpecialAbilityTemplate getTemplate(string name)
		{
			if (!Templates.ContainsKey(name))
				Logger.Bomb("ability template " + name + " not found");
			return Templates[name];
		}
		
		private static void fillBases()
		{
			foreach (var ability in Bases)
			{
				// The base template is passed first and the derived one second.
				utils.UnityUtils.copyFromBase(Templates[ability.Value], Templates[ability.Key]);
			}
			Bases = null;
		}
		
		protected virtual void init(Dictionary<string, object> specialAbility)
		{
			Tip = getPossibleString(specialAbility, "Tip");
            Cooldown = getPossibleFloat(specialAbility, "Cooldown");
            MaxTargets = getPossibleInt(specialAbility, "MaxTargets");

            Icon = getPossibleString(specialAbility, "Icon");
            PortraitIcon = getPossibleString(specialAbility, "PortraitIcon");
            PortraitBackground = getPossibleString(specialAbility, "PortraitBackground");
            LockSFX = getPossibleString(specialAbility, "LockSFX");

            MaxRange = getPossibleFloat(specialAbility, "MaxRange");
            AdditionalRange = getPossibleFloat(specialAbility, "AdditionalRange");
			Template = getPossibleString(specialAbility, "Template");
            Bone = getPossibleString(specialAbility, "Bone");
            
            Damage = getPossibleFloat(specialAbility, "Damage");
            NumItems = getPossibleInt(specialAbility, "NumItems");
            NumLasers = getPossibleInt(specialAbility, "NumLasers");
            LUTIndex = getPossibleInt(specialAbility, "LUTIndex");
            DynamicCooldown = getPossibleBool(specialAbility, "DynamicCooldown");
			TargetLock = getPossibleBool(specialAbility, "TargetLock");
            StallAI = getPossibleBool(specialAbility, "StallAI");
            DontTriggerSpawners = getPossibleBool(specialAbility, "DontTriggerSpawners");
            BlockedByWalls = getPossibleBool(specialAbility, "BlockedByWalls");

            OverkillCooldownMultiplier = getPossibleFloat(specialAbility, "OverkillCooldownMultiplier");
            OverkillDamageMultiplier = getPossibleFloat(specialAbility, "OverkillDamageMultiplier");
            AOERadius = getPossibleFloat(specialAbility, "AOERadius");
            Speed = getPossibleFloat(specialAbility, "Speed");
            PickRadius = getPossibleFloat(specialAbility, "PickRadius");
            LaserSpeed = getPossibleFloat(specialAbility, "LaserSpeed");
            Timeout = getPossibleFloat(specialAbility, "Timeout");
            SpeedMultiplier = getPossibleFloat(specialAbility, "SpeedMultiplier");
            Modifiers = Modifiers.parse(specialAbility, "Modifiers");
            LOSBlockAngle = getPossibleFloat(specialAbility, "LOSBlockAngle");

            // An unknown weapon name makes the dictionary indexer throw KeyNotFoundException.
            if (specialAbility.ContainsKey("Weapon"))
            {
                string weaponName = specialAbility["Weapon"].ToString();
                Weapon = WeaponTemplate.Templates[weaponName];
            }

			// Timeouts are set only when their keys are present, so a missing key leaves the field
			// at its declared default.
			if (specialAbility.ContainsKey("TargetingTimeout"))
				TargetingTimeout = getPossibleFloat(specialAbility, "TargetingTimeout", 1.5f); // default value from here
			if (specialAbility.ContainsKey("PauseTimeout"))
				PauseTimeout = getPossibleFloat(specialAbility, "PauseTimeout", 0.5f);
			if (specialAbility.ContainsKey("FinalPauseTimeout"))
				FinalPauseTimeout = getPossibleFloat(specialAbility, "FinalPauseTimeout", 0.5f);
		}

        public float Modifier
        {
            get
            {
                // Same value as SpeedMultiplier.
                return SpeedMultiplier;
            }
        }

        public float getDamageMultiplier(string target)
        {
            // Stays 1 when target is null or no Modifiers were parsed.
            float mult = 1.0f;
            if (target != null && Modifiers != null)
            {
                mult = Modifiers.getModifier(target, Modifiers.Type.Ability, true);
            }
            return mult;
        }

        public float getDamage(string target)
        {
            float mult = getDamageMultiplier(target);
            // Example: Damage 40 with a 1.5 target modifier gives 60.
            return Damage * mult;
        }

        public float DPS(float damageAddition = 0f, int numItemsAddition = 0)
        {
            // A weapon wins over the other cases and ignores numItemsAddition.
            if (Weapon != null)
            {
                return Weapon.Damage + damageAddition;
            }
            else if (NumItems != 0 && Template != null)
            {
                // Each item's damage comes from the weapon of the enemy template it spawns;
                // example: weapon damage 10, damageAddition 2, NumItems 4, numItemsAddition 1 give
                // 12 × 5 = 60.
                EnemyTemplate et = EnemyTemplate.Templates[Template];
                WeaponTemplate wt = WeaponTemplate.Templates[et.Weapon];
                return (wt.Damage + damageAddition) * (NumItems + numItemsAddition);
            }
            else
            {
                // With no weapon and no items, the plain Damage plus the addition is returned.
                return Damage + damageAddition;
            }
        }

        public WeaponTemplate getWeapon()
        {
            return Weapon;
        }

        public void apply(MechTemplate template, GameObject obj)
        {
            // LUTIndex 0 means no LUT is applied.
            if (LUTIndex != 0)
            {
                template.applyLUT(obj, LUTIndex);
            }
        }
	}
}
