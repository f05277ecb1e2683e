/*
 * Loads component and skin templates from a config dictionary into one static registry. It
 * resolves "Base" inheritance, records the highest value of each numeric stat across all
 * templates, and then serves per-template behaviour: applying bonuses to a mech object, building
 * description substitutions, refunds, purchase and certificate checks. InitComponents must run
 * before getMaxStat or getComponentTemplate, and WeaponTemplate.Templates must already hold every
 * weapon id that a template names. CritTemplate loads named critical-hit tables after its own Init
 * and turns them into fixed or randomly rolled damage multipliers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using combat;
using utils;
using UnityEngine;

namespace settings
{
	/// <summary>
	/// One equippable component read from config; instance fields hold its bonuses, and the static
	/// fields hold the registry shared by every component and skin.
	/// </summary>
	public class ComponentTemplate : ObjectTemplate
	{
		public const string DRONE_PREFIX = "dr";

		/// <summary>
		/// Component type names compared against Type; WEAPON also serves as the config key that
		/// read uses to fill the inherited Weapon field.
		/// </summary>
		public const string ABILITY = "Ability";
		public const string MAIN = "Main";
		public const string CORE = "Core";
		public const string FRAME = "Frame";
		public const string CUSTOM = "Custom";
		public const string WEAPON = "Weapon";

		public Modifiers Modifiers;
		public Color Tint;

		/// <summary>
		/// Fields named Bonus are multipliers that adjustHealth and apply use only when they are
		/// nonzero, so 0 means no change; fields named Addition are added as they are.
		/// </summary>
		public float HealthBonus = 0f;
		public float SpeedBonus = 0f;
		public float AbilityCooldownBonus = 0f;
		public float AbilityRangeBonus = 0f;
		public float AbilityDamageBonus = 0f;
		public float AbilitySpeedBonus = 0f;
		public float AbilityRadiusBonus = 0f;
		public float AbilityTargetingTimeBonus = 0f;
		public float AbilityPauseTimeoutBonus = 0f;
		public float AbilityTimeoutMultiplier = 0f;
		public float AbilityLineDamageBonus = 0f;
		public float AbilityAoEDamage = 0f;
		/// <summary>
		/// Upper limit on the locomotor's rotate speed in apply; 0 turns the limit off.
		/// </summary>
		public float RotationClamp = 0f;
		public float LaserSizeMultiplier = 0f;
		public float LaserSpeedMultiplier = 0f;
		public int AbilityMaxTargetsAddition = 0;
		public int AbilityDronesAddition = 0;
		/// <summary>
		/// Shown through componentLevelName as a roman-numeral slot header.
		/// </summary>
		public int RequiredSlotLevel = 0;
		/// <summary>
		/// Nonzero values gate canBuy on tier points and switch Refund to the battle-points
		/// conversion.
		/// </summary>
		public int RequiredXP = 0;
		public float AbilityShieldAddition = 0f;
		public float AbilityShieldDecayAddition = 0f;
		public float AbilityShieldDecayDelayAddition = 0f;
		public float HealthAddition = 0f;
		public float SpeedAddition = 0f;
		public float AbilityRangeAddition = 0f;
		public float AbilityPauseTimeoutAddition = 0f;
		public float AbilityRadiusAddition = 0f;
		public float AbilityDamageAddition = 0f;
		public float AbilityRadiusDamageMultiplier = 0f;
		public float WeaponRangeAddition = 0f;
		public float WeaponDamageAddition = 0f;
		public float WeaponAutoReloadAddition = 0f;
		public int AbilityNumLasersAddition = 0;

		public string Type = null;
		public string Icon = null;
		public string DiscountType = null;
		/// <summary>
		/// Filled from the "Base" config key in read, so it holds the id of the parent template.
		/// </summary>
		public string Family = null;
		public string AbilityWeapon = null;
		public string Armor = null;
		public string ShieldArmor = null;
		public string Rarity = null;
		public string Texture = null;
		public string Crit = null;
		public Vector3 AttachOffset;

		/// <summary>
		/// Read from the singular "CertType" key; null means no certificate lock.
		/// </summary>
		public string[] CertTypes = null;
		public string[] AttachBone = null;
		/// <summary>
		/// Root mech ids allowed to use this component; null means any mech.
		/// </summary>
		public string[] LimitUse;
		public bool BlackMarketOnly;
		public bool SmugglerOnly;
		public bool Hidden;

		/// <summary>
		/// For each component id, the key names present in its raw config entry; filled before any
		/// template is built.
		/// </summary>
		public static Dictionary<string, List<string>> TemplateStats = null;

		/// <summary>
		/// Keyed by prefix plus field name; built once every template has been loaded and its base
		/// filled.
		/// </summary>
		private static Dictionary<string, float> MaxStatValues = null;
		public static Dictionary<string, ComponentTemplate> ComponentTemplates = null;
		/// <summary>
		/// Child id to base id; exists only while loading and is set to null by fillBases.
		/// </summary>
		private static Dictionary<string, string> ComponentBases = null;
		/// <summary>
		/// Ids loaded early because a child named them as its base, so addItem can skip them
		/// quietly when the main loop reaches them; discarded at the end of InitComponents.
		/// </summary>
		private static HashSet<string> ForcedLoad = null;

		/// <summary>
		/// Joins prefix and name into the lookup key, e.g. prefix "dr" and name "HealthBonus" give
		/// "drHealthBonus"; a key never recorded returns 0.
		/// </summary>
		public static float getMaxStat( string name, string prefix = "")
		{
			prefix += name;

			if ( MaxStatValues.ContainsKey(prefix) )
			{
				return MaxStatValues[prefix];
			}

			return 0f;
		}

		/// <summary>
		/// The order below matters: each step reads state left by the one before it.
		/// </summary>
		public static void InitComponents(Dictionary<string, object> config)
		{
			ComponentBases = new Dictionary<string, string>(32);
			ComponentTemplates = new Dictionary<string, ComponentTemplate>();
			ForcedLoad = new HashSet<string>();
			TemplateStats = new Dictionary<string, List<string>>();

			// Runs first so TemplateStats covers every component before any template is read.
			addItemStats(config);

			addItems("components", config, createTemplate);
			// Skins share ComponentTemplates with components, so a skin id that repeats a
			// component id hits the duplicate check in addItem.
			addItems("skins", config, createSkin);

			// Runs after both sections have loaded, so every base id named by a child is already
			// registered.
			fillBases();
			postUpdate();

			// Computed after postUpdate, so the maxima see templates as fillBases left them.
			MaxStatValues = getMaxStats();

			ForcedLoad.Clear();
			ForcedLoad = null;
		}

		/// <summary>
		/// Factory that picks the concrete template class for one raw entry; it receives the whole
		/// section so it can load a base on demand.
		/// </summary>
		private delegate ComponentTemplate OnCreate(Dictionary<string, object> data, Dictionary<string, object> components );

		/// <summary>
		/// Precedence is "Drones", then "Gold", then "Base". Of the base types, only a drones base
		/// carries over to the child; any other base gives a plain ComponentTemplate.
		/// </summary>
		private static ComponentTemplate createTemplate(Dictionary<string, object> data, Dictionary<string, object> components )
		{
			if ( data.ContainsKey("Drones") )
			{
				return new DronesComponentTemplate();
			}
			else if ( data.ContainsKey("Gold") )
			{
				return new GoldComponentTemplate();
			}
			else if ( data.ContainsKey("Base") )
			{
				string baseKey = data["Base"].ToString();

				if ( ! ComponentTemplates.ContainsKey(baseKey) )
				{
					// Recorded before the load so that addItem returns without logging when the
					// outer loop later reaches this id.
					ForcedLoad.Add(baseKey);
					// Loads the base recursively, so a chain of bases is registered deepest first;
					// a base id missing from the section makes the indexer throw
					// KeyNotFoundException.
					addItem(baseKey, components[baseKey], createTemplate, components);
				}

				ComponentTemplate baseTemplate = ComponentTemplates[baseKey];

				if ( baseTemplate is DronesComponentTemplate )
				{
					return new DronesComponentTemplate();
				}
			}

			return new ComponentTemplate();
		}

		/// <summary>
		/// Every skins entry becomes a SkinTemplate whatever keys it holds.
		/// </summary>
		private static ComponentTemplate createSkin(Dictionary<string, object> data, Dictionary<string, object> components )
		{
			return new SkinTemplate();
		}

		/// <summary>
		/// Records only key names, not values; each component id gets a fresh list.
		/// </summary>
		private static void addItemStats(Dictionary<string, object> config)
		{
			Dictionary<string, object> comps = (Dictionary<string, object>) config["components"];

			// construct a list of required values from the defs
			foreach ( var i in comps )
			{
				KeyValuePair<string, object> def = (KeyValuePair<string, object>) i;
				Dictionary<string, object> details = (Dictionary<string, object>) def.Value;

				TemplateStats[def.Key] = new List<string>();

				foreach ( var j in details )
				{
					TemplateStats[def.Key].Add(j.Key);
				}
			}

		}

		private static void addItems(string label, Dictionary<string, object> config, OnCreate onCreate)
		{
			if ( ! config.ContainsKey(label) )
			{
				Logger.Crash("config does not contain " + label + " data");
			}

			Dictionary<string, object> comps = (Dictionary<string, object>) config[label];

			// construct the templates
			foreach ( var i in comps )
			{
				KeyValuePair<string, object> def = (KeyValuePair<string, object>) i;

				// Passes the same section so forced base loads look up ids within it.
				addItem(def.Key, def.Value, onCreate, comps);
			}

			// Called after each section, so it runs once for components and once for skins.
			WeaponTemplate.calculateMaxStats();
		}

		/// <summary>
		/// Builds one template in a fixed order: the factory picks the class, loadObject fills
		/// inherited fields, read fills component fields, and only then is it registered.
		/// </summary>
		private static void addItem(string id, object data, OnCreate onCreate, Dictionary<string, object> components )
		{
			if ( ComponentTemplates.ContainsKey(id) )
			{
				// seal up holes where there could be forced loads that don't succeed
				if ( ! ForcedLoad.Contains(id) )
				{
					Logger.Bomb("component " + id + " already loaded");
				}

				return;
			}

			Dictionary<string, object> details = (Dictionary<string, object>) data;

			ComponentTemplate template = onCreate(details, components);

			loadObject(template, id, details);

			template.read(details);

			ComponentTemplates[id] = template;

			// A base is always registered before its child, so ComponentBases receives entries in
			// load order.
			if ( details.ContainsKey("Base") )
			{
				ComponentBases[id] = details["Base"].ToString();
			}
		}

		/// <summary>
		/// Formats RGB as six hex digits and drops alpha, truncating each channel: Color(1, 0.5, 0)
		/// gives 255, 127, 0, which is "FF7F00".
		/// </summary>
		private static string getAsByte(Color c)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}", (int)(c.r * 255.0F), (int)(c.g * 255.0F), (int)(c.b * 255.0F));
		}

		/// <summary>
		/// The first value seen seeds the entry, except HealthAddition, which is seeded with 0 so
		/// its maximum never falls below 0 (a lone -50 leaves 0). AbilityCooldownBonus keeps the
		/// smallest value (0.9 then 0.8 gives 0.8); every other stat keeps the largest.
		/// </summary>
		private static void addMaxStat( string name, float val, Dictionary<string, float> stats)
		{
			if ( ! stats.ContainsKey(name) )
			{
				if ( name == "HealthAddition" )
				{
					stats[name] = 0f;
				}
				else
				{
					stats[name] = val;
				}
			}

			if ( name == "AbilityCooldownBonus" )
			{
				stats[name] = Mathf.Min( stats[name], val );
			}
			else
			{
				stats[name] = Mathf.Max( stats[name], val );
			}
		}

		/// <summary>
		/// Takes the field list from the first non-drones template in enumeration order and reuses
		/// it for every template.
		/// </summary>
		private static Dictionary<string, float> getMaxStats()
		{
			Dictionary<string, float> stats = new Dictionary<string, float>();

			FieldInfo[] infos = null;

			foreach ( var entry in ComponentTemplates )
			{
				ComponentTemplate template = entry.Value;

				if ( template is DronesComponentTemplate )
				{
					continue;
				}

				infos = template.GetType().GetFields();

				break;
			}

			foreach ( var entry in ComponentTemplates )
			{
				ComponentTemplate compTemplate = entry.Value;

				// Virtual, so subclasses can record their own stats under their own prefix.
				compTemplate.getMaxStats(infos, stats, string.Empty);

				if ( compTemplate.AbilityWeapon != null )
				{
					// An AbilityWeapon id missing from WeaponTemplate.Templates throws
					// KeyNotFoundException.
					WeaponTemplate weapon = WeaponTemplate.Templates[ compTemplate.AbilityWeapon ];
					addMaxStat( "AbilityWeaponRadius", weapon.Radius, stats );
					addMaxStat( "AbilityWeaponDamage", weapon.Damage, stats );
				}
			}

			return stats;
		}

		/// <summary>
		/// Each instance field that UnityUtils.zeroField does not skip is turned into a string and
		/// parsed as a number. Bools, text and arrays fail to parse and are ignored, so HealthBonus
		/// 1.2 records prefix + "HealthBonus" = 1.2. An exception on one field is logged, and the
		/// loop goes on with the next.
		/// </summary>
		public virtual void getMaxStats( FieldInfo[] infos, Dictionary<string, float> stats, string prefix )
		{
			float baseFloat = 0f;
			int baseInt = 0;

			foreach ( var i in infos )
			{
				if ( i.IsStatic )
				{
					continue;
				}

				try
				{
					object o = i.GetValue(this);

					if ( UnityUtils.zeroField(o) )
						continue;

					string s = o.ToString();

					if ( float.TryParse(s, out baseFloat) )
					{
						addMaxStat( prefix + i.Name, baseFloat, stats );
					}
					else if ( int.TryParse( s, out baseInt) )
					{
						addMaxStat( prefix + i.Name, baseInt, stats );
					}
				}
				catch (Exception e)
				{
					Logger.Exception(e);
				}
			}
		}

		/// <summary>
		/// The base versions ignore their prefix or drone argument and return the stored field;
		/// subclasses may override them.
		/// </summary>
		public virtual float weaponDamageAddition( string prefix )
		{
			return WeaponDamageAddition;
		}

		public virtual float weaponRangeAddition( bool drone )
		{
			return WeaponRangeAddition;
		}

		public virtual string getCrit( bool drone )
		{
			return Crit;
		}

		public virtual float getAbilityCooldownBonus()
		{
			return AbilityCooldownBonus;
		}

		/// <summary>
		/// Config keys mostly match field names. The exceptions are CertTypes from "CertType",
		/// Family from "Base", and the inherited Weapon field from the WEAPON constant.
		/// </summary>
		public virtual void read(Dictionary<string, object> templateData)
		{
			Modifiers = settings.Modifiers.parse( templateData, "Modifiers");

			HealthBonus = getPossibleFloat(templateData, "HealthBonus");
			SpeedBonus = getPossibleFloat(templateData, "SpeedBonus");
			AbilityCooldownBonus = getPossibleFloat(templateData, "AbilityCooldownBonus");
			AbilityRangeBonus = getPossibleFloat(templateData, "AbilityRangeBonus");
			AbilityDamageBonus = getPossibleFloat(templateData, "AbilityDamageBonus");
			AbilitySpeedBonus = getPossibleFloat(templateData, "AbilitySpeedBonus");
			AbilityRadiusBonus = getPossibleFloat(templateData, "AbilityRadiusBonus");
			AbilityTargetingTimeBonus = getPossibleFloat(templateData, "AbilityTargetingTimeBonus");
			AbilityPauseTimeoutBonus = getPossibleFloat(templateData, "AbilityPauseTimeoutBonus");
			AbilityTimeoutMultiplier = getPossibleFloat(templateData, "AbilityTimeoutMultiplier");
			AbilityLineDamageBonus = getPossibleFloat(templateData, "AbilityLineDamageBonus");
			AbilityAoEDamage = getPossibleFloat(templateData, "AbilityAoEDamage");
			AbilityMaxTargetsAddition = getPossibleInt(templateData, "AbilityMaxTargetsAddition");
			AbilityDronesAddition = getPossibleInt(templateData, "AbilityDronesAddition");
			RequiredSlotLevel = getPossibleInt(templateData, "RequiredSlotLevel");
			RequiredXP = getPossibleInt(templateData, "RequiredXP");
			AbilityShieldAddition = getPossibleFloat(templateData, "AbilityShieldAddition");
			AbilityShieldDecayAddition = getPossibleFloat(templateData, "AbilityShieldDecayAddition");
			AbilityShieldDecayDelayAddition = getPossibleFloat(templateData, "AbilityShieldDecayDelayAddition");
			AbilityPauseTimeoutAddition = getPossibleFloat(templateData, "AbilityPauseTimeoutAddition");
			AbilityRadiusAddition = getPossibleFloat(templateData, "AbilityRadiusAddition");
			AbilityDamageAddition = getPossibleFloat(templateData, "AbilityDamageAddition");
			AbilityRadiusDamageMultiplier = getPossibleFloat(templateData, "AbilityRadiusDamageMultiplier");
			WeaponRangeAddition = getPossibleFloat(templateData, "WeaponRangeAddition");
			WeaponDamageAddition = getPossibleFloat(templateData, "WeaponDamageAddition");
			WeaponAutoReloadAddition = getPossibleFloat(templateData, "WeaponAutoReloadAddition");
			AbilityNumLasersAddition = getPossibleInt(templateData, "AbilityNumLasersAddition");

			HealthAddition = getPossibleFloat(templateData, "HealthAddition");
			SpeedAddition = getPossibleFloat(templateData, "SpeedAddition");
			AbilityRangeAddition = getPossibleFloat(templateData, "AbilityRangeAddition");
			RotationClamp = getPossibleFloat(templateData, "RotationClamp");
			LaserSizeMultiplier = getPossibleFloat(templateData, "LaserSizeMultiplier");
			LaserSpeedMultiplier = getPossibleFloat(templateData, "LaserSpeedMultiplier");

			Weapon = getPossibleString(templateData, WEAPON);
			AbilityWeapon = getPossibleString(templateData, "AbilityWeapon");
			CertTypes = getPossibleStringArray(templateData, "CertType");
			Armor = getPossibleString(templateData, "Armor");
			ShieldArmor = getPossibleString(templateData, "ShieldArmor");
			Rarity = getPossibleString(templateData, "Rarity");
			Texture = getPossibleString(templateData, "Texture");
			Crit = getPossibleString(templateData, "Crit");

			Type = getPossibleString(templateData, "Type");
			Icon = getPossibleString(templateData, "Icon");
			DiscountType = getPossibleString(templateData, "DiscountType");
			LimitUse = getPossibleStringArray( templateData, "LimitUse" );
			AttachBone = getPossibleStringArray(templateData, "AttachBone");
			AttachOffset = getPossibleVector3(templateData, "AttachOffset");
			BlackMarketOnly = getPossibleBool( templateData, "BlackMarketOnly" );
			SmugglerOnly = getPossibleBool(templateData, "SmugglerOnly");
			Hidden = getPossibleBool(templateData, "Hidden");
			Family = getPossibleString(templateData, "Base");
			Tint = getPossibleColor(templateData, "Tint");
		}

		/// <summary>
		/// Returns the larger of the flat and the scaled estimate. Base 100 with a maximum addition
		/// of 50 and a maximum bonus of 1.2 gives flat 150 and percent 120, so 150; with no
		/// HealthBonus recorded, percent is 0.
		/// </summary>
		private float maxHealth( float baseHealth, string prefix )
		{
			float flat = baseHealth + getMaxStat("HealthAddition", prefix);
			float percent = baseHealth * getMaxStat("HealthBonus", prefix);
			return Mathf.Max( flat, percent );
		}

		protected override string BlackMarketType
		{
			get
			{
				return DiscountType;
			}
		}

		/// <summary>
		/// Adds first, then multiplies: 100 + 20 = 120, then × 1.5 = 180; a zero bonus skips the
		/// multiply.
		/// </summary>
		public float adjustHealth(float health)
		{
			health += HealthAddition;

			if ( HealthBonus != 0 )
			{
				health *= HealthBonus;
			}

			return health;
		}

		/// <summary>
		/// Drones return at once, with no stat changes and no mesh. Health and speed add before
		/// they multiply, as in adjustHealth, and health is rounded at each step: 100 + 25 = 125,
		/// then × 1.2 = 150. obj must carry BodyModule or Locomotor whenever the matching field is
		/// nonzero, or GetComponent yields null.
		/// </summary>
		public virtual void apply(world.Mech mech, GameObject obj, bool drone, string allianceInsignia)
		{
			// eventually do drone sockets when apply
			if ( drone == true )
			{
				return;
			}

			if ( HealthAddition != 0 )
			{
				BodyModule body = obj.GetComponent<BodyModule>();
				body.setBaseHealth( Mathf.RoundToInt(body.BaseHealth + HealthAddition) );
			}
			if ( HealthBonus != 0 )
			{
				BodyModule body = obj.GetComponent<BodyModule>();
				body.setBaseHealth( Mathf.RoundToInt(body.BaseHealth * HealthBonus) );
			}
			if ( SpeedAddition != 0 )
			{
				Locomotor locomotor = obj.GetComponent<Locomotor>();
				locomotor.MaxSpeed += SpeedAddition;
			}
			if ( SpeedBonus != 0 )
			{
				Locomotor locomotor = obj.GetComponent<Locomotor>();
				locomotor.MaxSpeed *= SpeedBonus;
			}
			if ( RotationClamp != 0 )
			{
				Locomotor locomotor = obj.GetComponent<Locomotor>();
				// Only ever lowers the rotate speed, never raises it.
				locomotor.RotateSpeed = Mathf.Min( locomotor.RotateSpeed, RotationClamp );
			}

			if ( LUTIndex != 0 )
			{
				mech.Template.applyLUT( obj, LUTIndex );
			}

			// can return the result of createMesh if we need to bubble up that piece to look up maxes
			createMesh(obj, mech, drone, false, allianceInsignia);
		}

		/// <summary>
		/// The base class builds nothing and returns null; subclasses override it.
		/// </summary>
		public virtual GameObject createMesh( GameObject parent, world.Mech mech, bool drone, bool temporary, string allianceInsignia = null )
		{
			return null;
		}

		/// <summary>
		/// An explicit Template wins; otherwise the weapon's model is used, and an unknown Weapon
		/// id throws KeyNotFoundException.
		/// </summary>
		public override string getModelTemplate()
		{
			if ( Template != null )
			{
				return Template;
			}

			if ( Weapon != null )
			{
				WeaponTemplate weaponTemplate = WeaponTemplate.Templates[Weapon];
				return weaponTemplate.Model;
			}

			return null;
		}

		/// <summary>
		/// The weapon texture is set first so that this component's own Texture, when present, is
		/// written afterwards; the glow colour is always set to Tint.
		/// </summary>
		public virtual void modifyModel( GameObject obj )
		{
			if ( Type == WEAPON )
			{
				WeaponTemplate weapon = WeaponTemplate.Templates[Weapon];
				weapon.setTexture(obj);
			}

			if ( Texture != null )
			{
				Texture texture = utils.TextureCache.getTexture( Texture );

				if ( texture == null )
				{
					Logger.Bomb( "no texture found named " + Texture );
				}

				utils.UnityUtils.setMaterialTextureValue( obj, "_DiffuseTex", texture, new string[]{ "fx", "lut" });
			}

			utils.UnityUtils.setGlowColor(obj, Tint);
		}

		/// <summary>
		/// Compares UpgradeMatrix.getRoot(mechId) against LimitUse, so the list must hold the ids
		/// that getRoot returns.
		/// </summary>
		public bool isValidFor( string mechId )
		{
			if ( LimitUse != null )
			{
				mechId = UpgradeMatrix.getRoot(mechId);

				if ( Array.IndexOf( LimitUse, mechId ) < 0 )
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The XP gate is checked before the inherited purchase rules, and RequiredXP 0 skips it.
		/// </summary>
		public override world.Player.EBuyResult canBuy()
		{
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

			if ( RequiredXP != 0 && player.Tier.Points < RequiredXP )
			{
				return world.Player.EBuyResult.NoBattlePoints;
			}

			return base.canBuy();
		}

		/// <summary>
		/// Logs through Logger.Crash and returns null if that call returns.
		/// </summary>
		public static ComponentTemplate getComponentTemplate(string id)
		{
			if ( ! ComponentTemplates.ContainsKey(id) )
			{
				Logger.Crash( "no component exists name " + id );
				return null;
			}

			return ComponentTemplates[id];
		}

		/// <summary>
		/// A base is loaded before its child, so in load order an inherited base is filled before
		/// templates that derive from it. Drones templates also copy their nested DronesTemplate.
		/// </summary>
		private static void fillBases()
		{
			foreach (var kvp in ComponentBases)
			{
				UnityUtils.copyFromBase( ComponentTemplates[kvp.Value], ComponentTemplates[kvp.Key] );
				// BIG HACK: i don't want to generalize box stuff
				if ( ComponentTemplates[kvp.Value] is DronesComponentTemplate )
				{
					UnityUtils.copyFromBase( (ComponentTemplates[kvp.Value] as DronesComponentTemplate).DronesTemplate, (ComponentTemplates[kvp.Key] as DronesComponentTemplate).DronesTemplate );
				}
			}

			ComponentBases = null;
		}

		/// <summary>
		/// Wraps each name that has a Rarity in the NGUI colour markup "[RRGGBB]name[-]", e.g.
		/// "[FF7F00]name[-]"; runs once, after localiseTags.
		/// </summary>
		private static void postUpdate()
		{
			foreach (var kvp in ComponentTemplates)
			{
				kvp.Value.localiseTags();

				if ( kvp.Value.Name != null && kvp.Value.Rarity != null )
				{
					Color c = kvp.Value.getColor();
					kvp.Value.Name = "[" + getAsByte(c) + "]" + kvp.Value.Name + "[-]";
				}
			}
		}

		/// <summary>
		/// Null CertTypes means unlocked; otherwise the component is locked unless the home player
		/// holds any one of the listed certificates for this mech, so an empty array stays locked.
		/// </summary>
		public bool isCertLocked(string mechId)
		{
			bool locked = false;

			if ( CertTypes != null )
			{
				locked = true;

				world.Player pd = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

				// if we have any match then it's unlocked
				foreach( var cert in CertTypes )
				{
					if ( pd.MechData.hasCertificate( mechId, cert ) )
					{
						locked = false;
						break;
					}
				}
			}

			return locked;
		}

		/// <summary>
		/// Returns the name for the first certificate, in CertTypes order and then in
		/// BalanceSettings.Certificates order, that matches the type and suits the mech; null if
		/// none does.
		/// </summary>
		public string certName(MechTemplate mechTemplate)
		{
			if ( CertTypes != null )
			{
				foreach( var cert in CertTypes )
				{
					foreach ( var certificate in BalanceSettings.Certificates )
					{
						if ( certificate.CertType == cert && certificate.validForMech( mechTemplate ) )
						{
							ObjectTemplate template = ObjectTemplate.getTemplate( certificate.Template );

							return template.Name;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Defaults to 1 when there is no target or no Modifiers.
		/// </summary>
		public float getDamageMultiplier(string target, Modifiers.Type type)
		{
			float multiplier = 1f;

			if ( target != null && Modifiers != null )
			{
				multiplier = Modifiers.getModifier( target, type, true );
			}

			return multiplier;
		}

		public string componentLevelName()
		{
			return componentHeader( Type, RequiredSlotLevel );
		}

		/// <summary>
		/// The level selects a "roman_" key, e.g. 3 looks up "roman_3", and the type name is
		/// localised under "components".
		/// </summary>
		public static string componentHeader( string typeName, int level )
		{
			string locale = Localizer.lookup("components", typeName);

			Dictionary<string, string> args = new Dictionary<string, string>{ {"value", locale}, {"level", Localizer.lookup("ui", "roman_" + level)} };

			return Localizer.lookup("ui", "componentSlotHeader", args);
		}

		/// <summary>
		/// A null or unknown rarity falls back to "common", which must therefore exist in
		/// ClientSettings.Rarities.
		/// </summary>
		public Color getColor()
		{
			if ( Rarity != null && ClientSettings.Rarities.ContainsKey(Rarity) )
			{
				return ClientSettings.Rarities[Rarity].Color;
			}

			return ClientSettings.Rarities["common"].Color;
		}

		/// <summary>
		/// Non-weapons get (0, 0, -100); weapons with a nonzero Windup get (-45, 35, -100), and
		/// other weapons (-20, 0, -100).
		/// </summary>
		public Vector3 displayOffset()
		{
			Vector3 offset = Vector3.zero;

			if ( Type == WEAPON )
			{
				WeaponTemplate wt = WeaponTemplate.Templates[Weapon];

				// special stuff for zooming on the launchers
				if ( wt.Windup != 0 )
				{
					offset.x = -45f;
					offset.y = 35f;
				}
				else
				{   // and a barrel special
					offset.x = -20f;
				}

			}
			offset.z = -100f;

			return offset;
		}

		/// <summary>
		/// RequiredXP takes priority, then cost[2], then the inherited refund. Only slots 0 and 1
		/// are filled, each rounded up: RequiredXP 7 with a conversion of 0.5 gives 3.5, which
		/// becomes 4.
		/// </summary>
		public override int[] Refund()
		{
			if ( RequiredXP != 0 )
			{
				int[] costs = utils.CostUtils.createCosts( 0 );
				costs[0] = Mathf.CeilToInt(RequiredXP * Settings.BattlePointsSellConversion[0]);
				costs[1] = Mathf.CeilToInt(RequiredXP * Settings.BattlePointsSellConversion[1]);

				return costs;
			}

			int[] cost = Cost();

			// sell components at a higher rate
			if ( cost[2] != 0 )
			{
				int[] costs = utils.CostUtils.createCosts( 0 );
				costs[0] = Mathf.CeilToInt(cost[2] * Settings.InfluenceSellConversion[0]);
				costs[1] = Mathf.CeilToInt(cost[2] * Settings.InfluenceSellConversion[1]);

				return costs;
			}

			return base.Refund();
		}

		protected override float getSellPercent()
		{
			return Settings.ComponentSellPercent;
		}

		public string getLockedIcon(string mechId)
		{
			if ( isCertLocked(mechId) )
			{
				return "ic_Certificate";
			}

			return string.Empty;
		}

		/// <summary>
		/// A blank template with only Type copied, so every bonus is 0 and every other string is
		/// null.
		/// </summary>
		public ComponentTemplate createBaseForCompare()
		{
			ComponentTemplate template = new ComponentTemplate()
			{
				Type = Type,
			};

			return template;
		}

		/// <summary>
		/// A key is added only when its value is nonzero or set. Speed is scaled by
		/// MechSpeedConversion and gets a leading "+" when positive, and line damage 0.25 shows as
		/// "25". Armor and ShieldArmor both write "armor_percent", so ShieldArmor wins when both
		/// are set. Only the first crit entry's Percent is shown.
		/// </summary>
		protected override Dictionary<string, string> descSubs()
		{
			Dictionary<string, string> subs = new Dictionary<string, string>();

			if ( HealthAddition != 0 )
			{
				subs["health_addition"] = HealthAddition.ToString();
			}
			if ( SpeedAddition != 0 )
			{
				float speed = SpeedAddition * ClientSettings.MechSpeedConversion;
				subs["speed_addition"] = ( speed > 0 ? "+" : string.Empty ) + speed;
			}
			if ( AbilityRangeAddition != 0 )
			{
				subs["ability_range_addition"] = AbilityRangeAddition.ToString();
			}
			if ( AbilityShieldAddition != 0 )
			{
				subs["shield_addition"] = AbilityShieldAddition.ToString();
			}
			if ( AbilityCooldownBonus != 0 )
			{
				subs["ability_cooldown"] = subBonus( AbilityCooldownBonus );
			}
			if ( AbilityRadiusBonus != 0 )
			{
				subs["ability_radius_bonus"] = subBonus( AbilityRadiusBonus );
			}
			if ( AbilityRadiusAddition != 0 )
			{
				subs["ability_radius_addition"] = AbilityRadiusAddition.ToString();
			}
			if ( AbilityPauseTimeoutBonus != 0 )
			{
				subs["ability_pause_timeout_bonus"] = subBonus( AbilityPauseTimeoutBonus );
			}
			if ( AbilityDamageAddition != 0 )
			{
				subs["ability_damage_addition"] = AbilityDamageAddition.ToString();
			}
			if ( AbilityMaxTargetsAddition != 0 )
			{
				subs["ability_max_targets_addition"] = AbilityMaxTargetsAddition.ToString();
			}
			if ( AbilityLineDamageBonus != 0 )
			{
				subs["ability_line_damage_bonus"] = Mathf.RoundToInt( AbilityLineDamageBonus * 100f ).ToString();
			}
			if ( AbilityAoEDamage != 0 )
			{
				subs["ability_aoe_damage"] = AbilityAoEDamage.ToString();
			}
			if ( AbilityDronesAddition != 0 )
			{
				subs["ability_drones_addition"] = AbilityDronesAddition.ToString();
			}
			if ( Type == WEAPON )
			{
				WeaponTemplate weapon = WeaponTemplate.Templates[Weapon];
				if ( weapon.Crit != null )
				{
					CritTemplate temp = CritTemplate.Templates[weapon.Crit];
					subs["crit_percent"] = Mathf.RoundToInt( temp.Crits[0].Percent * 100f ).ToString();
				}
			}
			else
			{
				string critTemplate = getCrit(true);
				if ( critTemplate != null )
				{
					CritTemplate temp = CritTemplate.Templates[critTemplate];
					CritTemplate.Crit crit = temp.Crits[0];
					subs["crit_percent"] = Mathf.RoundToInt( crit.Percent * 100f ).ToString();
				}
			}
			if ( Armor != null )
			{
				ArmorTemplate armor = ArmorTemplate.Templates[Armor];
				subs["armor_percent"] = (armor.displayValue() * 100f).ToString();
			}
			if ( ShieldArmor != null )
			{
				ArmorTemplate armor = ArmorTemplate.Templates[ShieldArmor];
				subs["armor_percent"] = (armor.displayValue() * 100f).ToString();
			}
			if ( Modifiers != null )
			{
				subs["modifiers"] = (Modifiers.displayValue() * 100f).ToString();
			}

			return subs;
		}

		/// <summary>
		/// Negative values give (1 - bonus) × 100, so -0.2 gives 120; other values give (bonus - 1)
		/// × 100, so 0.8 gives -20 and 1.25 gives 25.
		/// </summary>
		private string subBonus(float bonus)
		{
			if ( bonus < 0f )
			{
				bonus = (1f - bonus) * 100f;
			}
			else
			{
				bonus = (bonus - 1f) * 100f;
			}

			return Mathf.Round(bonus).ToString();
		}
	}

	/// <summary>
	/// Named critical-hit tables, each an ordered list of entries matched against the target mech.
	/// </summary>
	public class CritTemplate : SettingsReader
	{
		/// <summary>
		/// A null Templates array makes the entry match any target.
		/// </summary>
		public class Crit
		{
			public string[] Templates;
			public float Percent;
			public float Multiplier;
		}

		public Crit[] Crits;
		public string Locale;

		public static Dictionary<string, CritTemplate> Templates;

		/// <summary>
		/// Shared by every roll; created in Init, which must run before random,
		/// calcDamageMultiplier or doFX.
		/// </summary>
		private static System.Random m_random;
		private static string m_locale;

		/// <summary>
		/// Each entry must hold a "list"; Crits is sized to that list and filled in its order. The
		/// floating-text string is localised once here.
		/// </summary>
		public static void Init(Dictionary<string, object> config)
		{
			if ( ! config.ContainsKey("crits") )
			{
				Logger.Crash("config does not contain crits data");
			}

			m_random = new System.Random();
			m_locale = Localizer.lookup("ui:combatCriticalHit");

			Templates = new Dictionary<string, CritTemplate>();

			Dictionary<string, object> crits = (Dictionary<string, object>) config["crits"];

			foreach ( var i in crits )
			{
				KeyValuePair<string, object> crit = (KeyValuePair<string, object>) i;

				Dictionary<string, object> details = (Dictionary<string, object>) crit.Value;
				List<object> list = (List<object>) details["list"];

				CritTemplate template = new CritTemplate();
				template.Crits = new Crit[list.Count];

				template.Locale = getPossibleString( details, "locale" );

				int count = 0;

				foreach (var j in list)
				{
					Dictionary<string, object> data = (Dictionary<string, object>) j;

					// read it as if it was a template
					Crit criticalHit = new Crit();
					criticalHit.Multiplier = getPossibleFloat(data, "Multiplier");
					criticalHit.Percent = getPossibleFloat(data, "Percent");
					criticalHit.Templates = getPossibleStringArray(data, "Templates");

					template.Crits[count++] = criticalHit;
				}

				Templates[crit.Key] = template;
			}
		}

		/// <summary>
		/// The target is reduced to its root and the first matching entry wins, so an entry with no
		/// Templates shadows every entry after it.
		/// </summary>
		private Crit getCrit(string target)
		{
			target = UpgradeMatrix.getRoot(target);

			foreach ( Crit crit in Crits)
			{
				if ( crit.Templates == null
					 || Array.IndexOf(crit.Templates, target) >= 0 )
				{
					return crit;
				}
			}

			return null;
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name.
		/// </summary>
		public static CritTemplate getTemplate(string critName)
		{
			return Templates[critName];
		}

		// lookup powers
		public static float getDamageMultiplier( string critName, string target)
		{
			CritTemplate temp = getTemplate( critName );
			Crit crit = temp.getCrit(target);

			if ( crit != null )
			{
				return crit.Multiplier;
			}

			return 1f;
		}

		public static float random()
		{
			return (float) m_random.NextDouble();
		}

		/// <summary>
		/// Rolls a value in [0, 1): Percent 0.25 crits when the roll is below 0.25. Percent 1 or
		/// more always crits, and 0 or less never does.
		/// </summary>
		public static float calcDamageMultiplier( string critName, string target)
		{
			CritTemplate temp = Templates[critName];
			Crit crit = temp.getCrit(target);

			if ( crit != null )
			{
				float chance = random();

				if ( chance < crit.Percent )
				{
					return crit.Multiplier;
				}
			}

			return 1f;
		}

		/// <summary>
		/// Shows the cached critical-hit text at the target's stored position, and does nothing if
		/// the ObjectManager has no store for that id.
		/// </summary>
		public static void doFX(int source, int target)
		{
			Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(target);

			if ( store != null )
			{
				utils.NGUIUtils.FloatingText(m_locale, null, 0, Color.white, store.position, utils.NGUIUtils.FloatingTextType.CriticalHit );
			}
		}

	}
}
