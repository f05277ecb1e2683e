/*
 * Loads weapon definitions from the config's weapons section into a static name-keyed table and
 * answers derived questions about them. Init runs loadFrom, which parses each entry with defaults
 * and records any Base name. It then runs fillBases, which copies each base template into its
 * derived one through UnityUtils.copyFromBase, and finally fills zero aim angles and recoil times
 * with defaults. calculateMaxStats later records the largest range and DPS among weapons used by
 * component templates, and the instance methods compute DPS and travel time, check the firing arc
 * and apply the texture.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using utils;
using rendering;
using settings;

namespace combat
{
	public class WeaponTemplate : SettingsReader
	{	
		public static Dictionary<string, WeaponTemplate> Templates = new Dictionary<string, WeaponTemplate>(32);

		/// <summary>
		/// Holds the largest value seen per stat name, filled by calculateMaxStats; it is never
		/// cleared, so repeated calls keep older maxima.
		/// </summary>
		public static Dictionary<string, float> MaxStats = new Dictionary<string, float>();
		
		/// <summary>
		/// Defaults to 1 and is overwritten only when the config has an Instances key.
		/// </summary>
		public int Instances = 1;

		public PassThroughData PassThrough;

		public string Id;
		public string Model;
		public string Texture;
		public string Tracer;
		public string Projectile;
		public string PreShotFX;
		public string AoEFX;
		public string VisualHitFX;
		public string Type;
		public string PreShootSFX;
		public string ShootSFX;
		public string HitSFX;
		public string ReloadSFX;
		public string FireFX;
		public string RangeDecal;
		public string Crit;

		public float MinRange;
		public float MaxRange;
		public float PreClipTime;
		public float PreShotTime;
		public float PreShotFXTime;
		public float ShotTime;
		public float PostShotTime;
		public float ProjectileTime;
		public float ReloadTime;
		public float RackReloadTime;
		public float AutoReloadTime;
		public float Damage;
		public float DamageOverTime;
		public float ShieldDamage;
		public float DisableAmount;
		public float Radius;
		public float ArcTime;
		public float Angle;
		public float Rolloff;
		public float Windup;
		public float Winddown;
		public float WinddownDelay;
		public float AimAngleRadians;
		public float RecoilTime;
		public float LOSBlockAngle;
		public float DPSModifier;
		
		public int ClipSize;
		public int RackSize;
		public int LUTIndex;


		public int NumFiringBarrels;
		
		public bool TargetStructure;
		public bool TargetUnit;
		public bool TargetSniper;
		public bool TargetClosestNonWall;
		public bool TargetLowestHealth;
		public bool TargetAbilityHistory;
		
		public bool CanTargetWalls;
		public bool UpdateLosOnRotate;
		public bool NoSwitchWhenShooting;

		public bool ValidWhenClose;
		
		/// <summary>
		/// A running maximum of MaxRange over all loaded templates; loadFrom raises it and nothing
		/// here resets it.
		/// </summary>
		public static float LongestRange = 0.0f;
		
		public WeaponTemplate()
		{ }
		
		/// <summary>
		/// Maps a derived template name to its base name; it is non-null only during Init.
		/// </summary>
		static Dictionary<string, string> Bases = null;
		
		public static void Init(Dictionary<string, object> config)
		{
			// Templates is not cleared, so a repeat Init overwrites entries by name and keeps the
			// rest.
			Bases = new Dictionary<string, string>(32);
			
			loadFrom(config, "weapons");
			fillBases();
			
			foreach (var template in Templates)
			{
				// Zero here means no AimAngle was configured, since loadFrom converts degrees and
				// 0 stays 0; the client default in degrees is used instead.
				if (template.Value.AimAngleRadians == 0)
				{
					template.Value.AimAngleRadians = settings.ClientSettings.DefaultWeaponAimingAngleDegrees * Mathf.Deg2Rad;
				}
				
				if (template.Value.RecoilTime == 0f)
				{
					template.Value.RecoilTime = 0.1f;
				}
			}
		}
		
		static void loadFrom(Dictionary<string, object> config, string path)
		{
			// A missing section goes to Logger.Crash and no templates load.
			if (false == config.ContainsKey(path))
			{
				Logger.Crash("config does not contain " + path + " data");
				return;
			}
			
			Dictionary<string, object> weaponsDictionary = (Dictionary<string, object>) config[path];
			
			foreach (object o in weaponsDictionary)
			{
				KeyValuePair<string, object> kv = (KeyValuePair<string, object>) o;
				
				Dictionary<string, object> data = (Dictionary<string, object>) kv.Value;
				
				WeaponTemplate template = new WeaponTemplate();
				template.Id = kv.Key;

				template.MaxRange = getPossibleFloat(data, "MaxRange");
				template.ShotTime = getPossibleFloat(data, "ShotTime");
				template.Damage = getPossibleFloat(data, "Damage");
				template.DamageOverTime = getPossibleFloat(data, "DamageOverTime");
				template.ShieldDamage = getPossibleFloat(data, "ShieldDamage");
				template.DisableAmount = getPossibleFloat(data, "DisableAmount");

				template.Tracer = getPossibleString(data, "Tracer");
				template.Projectile = getPossibleString(data, "Projectile");
				template.PreShotFX = getPossibleString(data, "PreShotFX");
				template.AoEFX = getPossibleString(data, "AoEFX");
				template.VisualHitFX = getPossibleString(data, "VisualHitFX");
				template.PreShootSFX = getPossibleString(data, "PreShootSFX");
				template.ShootSFX = getPossibleString(data, "ShootSFX");
				template.HitSFX = getPossibleString(data, "HitSFX");
				template.ReloadSFX = getPossibleString(data, "ReloadSFX");
				template.FireFX = getPossibleString(data, "FireFX");
				template.RangeDecal = getPossibleString(data, "RangeDecal");
				template.Crit = getPossibleString(data, "Crit");
				template.Model = getPossibleString(data, "Model");
				template.Texture = getPossibleString(data, "Texture");
				
				template.MinRange = getPossibleFloat(data, "MinRange");
				template.Radius = getPossibleFloat(data, "Radius");
				template.ArcTime = getPossibleFloat(data, "ArcTime");
				template.PreClipTime = getPossibleFloat(data, "PreClipTime");
				template.PreShotTime = getPossibleFloat(data, "PreShotTime");
				template.PostShotTime = getPossibleFloat(data, "PostShotTime");
				template.PreShotFXTime = getPossibleFloat(data, "PreShotFXTime");

				template.ClipSize = getPossibleInt(data, "ClipSize");
				template.RackSize = getPossibleInt(data, "RackSize");
				template.NumFiringBarrels = getPossibleInt(data, "NumFiringBarrels");

				template.ReloadTime = getPossibleFloat(data, "ReloadTime");
				template.RackReloadTime = getPossibleFloat(data, "RackReloadTime");
				template.AutoReloadTime = getPossibleFloat(data, "AutoReloadTime");
				template.Angle = getPossibleFloat(data, "Angle");
				template.AimAngleRadians = getPossibleFloat(data, "AimAngle");
				template.Rolloff = getPossibleFloat(data, "Rolloff");
				
				template.Windup = getPossibleFloat(data, "Windup");
				template.Winddown = getPossibleFloat(data, "Winddown");
				template.WinddownDelay = getPossibleFloat(data, "WinddownDelay");
				
				template.TargetStructure = getPossibleBool(data, "TargetStructure");
				template.TargetUnit = getPossibleBool(data, "TargetUnit");
				template.TargetSniper = getPossibleBool(data, "TargetSniper");
				template.TargetClosestNonWall = getPossibleBool(data, "TargetClosestNonWall"); 
				template.TargetLowestHealth = getPossibleBool(data, "TargetLowestHealth");
				template.TargetAbilityHistory = getPossibleBool(data, "TargetAbilityHistory");
				
				template.CanTargetWalls = getPossibleBool(data, "CanTargetWalls");
				
				template.RecoilTime = getPossibleFloat(data, "RecoilTime");
				
				template.LOSBlockAngle = getPossibleFloat(data, "LOSBlockAngle");

				template.DPSModifier = getPossibleFloat(data, "DPSModifier");
				
				template.UpdateLosOnRotate = getPossibleBool(data, "UpdateLosOnRotate");
				
				template.NoSwitchWhenShooting = getPossibleBool(data, "NoSwitchWhenShooting");
				
				template.LUTIndex = getPossibleInt(data, "LUTIndex");
				
				template.ValidWhenClose = getPossibleBool(data, "ValidWhenClose");
				
				if (data.ContainsKey("ProjectileTime"))
				{
					// Parsed with the invariant culture, so a string value uses a dot as decimal
					// separator regardless of device locale.
					template.ProjectileTime = Convert.ToSingle(data["ProjectileTime"],
						System.Globalization.CultureInfo.InvariantCulture);
				}
				else
				{
					template.ProjectileTime = template.ShotTime;
				}

				if (data.ContainsKey("PassThru"))
				{
					template.PassThrough = new PassThroughData(
						(Dictionary<string, object>)data["PassThru"]);
				}

				if (data.ContainsKey("Instances"))
				{
					template.Instances = getPossibleInt(data, "Instances");
				}

				template.Type = getPossibleString(data, "Type");
				
				// turret
				if (template.Angle != 0 && template.Radius == 0)
				{
					// An angled weapon with no Radius takes MaxRange as its radius, e.g. Angle 60
					// and MaxRange 8 give Radius 8.
					template.Radius = template.MaxRange;
				}

				// The config gives degrees: 90 becomes about 1.571 radians.
				template.AimAngleRadians = template.AimAngleRadians * Mathf.Deg2Rad;
				
				// A missing or zero DPSModifier becomes 1, so DPS is unscaled.
				if (template.DPSModifier == 0)
				{
					template.DPSModifier = 1.0f;
				}
				
				LongestRange = Mathf.Max(template.MaxRange, LongestRange);
				
				Templates[kv.Key] = template;
				
				// The base is copied in after every entry has loaded, so a base may appear after
				// its derived weapon in the config.
				if (data.ContainsKey("Base"))
				{
					Bases[kv.Key] = data["Base"].ToString();
				}
				
			}
		}
		
		public static WeaponTemplate getTemplate(string name)
		{
			// If Logger.Bomb returns, the indexer below throws KeyNotFoundException.
			if (!Templates.ContainsKey(name))
			{
				Logger.Bomb("weapon template " + name + " not found");
			}
			
			return Templates[name];
		}
		
		public static void calculateMaxStats()
		{
			foreach(var componentPair in ComponentTemplate.ComponentTemplates)
			{
				// Only components with a weapon count, and each named weapon must exist or
				// getTemplate reports it.
				if (componentPair.Value.Weapon != null)
				{
					WeaponTemplate weaponTemplate = getTemplate(componentPair.Value.Weapon);
					
					addStat("MaxRange", weaponTemplate.MaxRange);
					addStat("DPS", weaponTemplate.DPS());
				}
			}
		}
		
		static void addStat(string name, float val)
		{
			// The first value is stored as is and later ones keep the maximum, e.g. 10 then 12
			// leaves 12.
			if (!MaxStats.ContainsKey(name))
			{
				MaxStats[name] = val;
			}
			else
			{
				MaxStats[name] = Mathf.Max(MaxStats[name], val);
			}
		}
		
		public float DPS()
		{
			return DPS(1, 0);
		}
		
		public float DPS(float speed, float damageAddition = 0f)
		{
			// speed multiplies the timings (PreShotTime excepted), so larger values lower DPS.
			float damage = Damage + damageAddition;
			
			// Clip calculations
			if (ClipSize != 0)
			{
				// One clip cycle is all shots, the reload, the pre-clip delay and, with rack
				// reloads, one rack reload per RackSize. Damage 10, ClipSize 5, ShotTime 0.2,
				// ReloadTime 1, no pre-clip or rack, speed 1: a 2 s cycle, 50 damage, 25 DPS.
				float cycleTime = ShotTime * speed * ClipSize; 
				cycleTime += ReloadTime * speed;
				cycleTime += PreClipTime * speed;
				if(RackReloadTime != 0f)
				{
					cycleTime += RackReloadTime * speed * RackSize;
				}

				float dmg = ClipSize * damage;
				// A nonzero RackSize multiplies damage per cycle, e.g. 50 with RackSize 2 gives
				// 100.
				if(RackSize != 0)
				{
					dmg *= RackSize;
				}

				return (dmg / cycleTime) * DPSModifier;
			}
			else
			{
				// Without clips, one shot takes ShotTime plus PreShotTime, e.g. 10 damage over 0.5
				// + 0.5 s is 10 DPS; with both times zero and nonzero damage the float division
				// gives infinity.
				return (damage / (ShotTime * speed + PreShotTime)) * DPSModifier;
			}
		}

		public float travelTime(Vector3 p1, Vector3 p2)
		{
			// Tracer weapons ask ProjectileManager for the travel time between the points,
			// projectile or hit-FX weapons use the fixed ArcTime, and others arrive instantly.
			if (Tracer != null)
			{
				return ProjectileManager.GetTravelTime(Tracer, p1, p2);
			}
			else if(this.Projectile != null || VisualHitFX != null)
			{
				return ArcTime;
			}
			return 0f;
		}
		
		public bool inAngle(Vector3 facing, Vector3 rayToTarget)
		{
			// Only rayToTarget is normalized, so facing must already be unit length.
			rayToTarget.Normalize();
			
			float angle = Vector3.Dot(facing, rayToTarget);
			// Clamping keeps floating-point error from pushing the dot product outside Acos's
			// domain, which would give NaN.
			angle = Mathf.Clamp(angle, -1.0f, 1.0f);
			
			angle = Mathf.Acos(angle);
			angle *= Mathf.Rad2Deg;
			
			// Angle is the full cone width: Angle 90 accepts targets up to 45 degrees off facing.
			if (angle > Angle * 0.5f)
			{
				return false; 
			}
			
			return true;
		}
		
		public void setTexture(GameObject obj)
		{
			// A null Texture leaves the object's texture untouched; a name missing from
			// TextureCache goes to Logger.Bomb.
			if (Texture != null)
			{
				UnityEngine.Texture tex = TextureCache.getTexture(Texture);
				if (tex == null)
				{
					Logger.Bomb("no texture found named " + Texture);
				}
				UnityUtils.setTexture(obj, tex, null);
			}
		}
		
		public static void InitForCombat()
		{
			foreach (var pair in Templates)
			{
				if (pair.Value.Tracer != null)
				{
					if (ProjectileTemplate.Templates.ContainsKey(pair.Value.Tracer))
					{
						ProjectileTemplate tmpl = ProjectileTemplate.Templates[pair.Value.Tracer];
						ProjectileManager.Touch(tmpl.Template);
					}
					else
					{
						Debug.Log(pair.Value.Tracer + " not found in library!");
					}
				}
			}
		}
		
		static void fillBases()
		{
			foreach (KeyValuePair<string, string> kv in Bases)
			{
				// A missing base goes to Logger.Crash; if that returns, the indexer throws
				// KeyNotFoundException.
				if (false == Templates.ContainsKey(kv.Value))
				{
					Logger.Crash("no " + kv.Value + " in base");
				}
				
				UnityUtils.copyFromBase(Templates[kv.Value], Templates[kv.Key]);
			}
			Bases.Clear();
			Bases = null;
		}
	}
}
