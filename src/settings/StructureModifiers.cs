/*
 * Loads the "structureMods" templates, in which a source structure adds range or health to, or
 * scales the weapon speed of, target structures within a radius. getModifier finds the first
 * template for a source, matched by its Id or by its upgrade root, and feeds the UI queries.
 * calculateValue works from the target side: it scans every template whose Targets contain the
 * target's root, finds the source object in the scene and applies that template's callback when
 * the source is in range and not still being built. Templates is null until Init runs.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine;

namespace settings
{
	public class StructureModifiers : SettingsReader 
	{	
		/// <summary>
		/// Each callback changes the running value in place, so the effects of several templates in
		/// range add up.
		/// </summary>
		private delegate void onExecute(ref float result);
		/// <summary>
		/// These are indices into m_callbacks and must follow the order in which the constructor
		/// fills that array.
		/// </summary>
		private const int RANGE_ADDITION = 0;
		private const int HEALTH_ADDITION = 1;
		private const int WEAPON_SPEED = 2;
		/// <summary>
		/// These hold the largest RangeAddition and HealthAddition across all loaded templates.
		/// They start at 0 and Init never resets them, so a negative addition never lowers them.
		/// </summary>
		public static float MaxRangeAddition;
		public static float MaxHealthAddition;
		public string Source;
		public string[] Targets;
		public float Range;
		public float RangeAddition;
		public float HealthAddition;
		public float WeaponSpeedBonus;
		public float SpeedBonus;
		public bool UseSourceRoot;
		onExecute[] m_callbacks;
		
		StructureModifiers()
		{
			// The order here must stay range, health, weapon speed to match RANGE_ADDITION,
			// HEALTH_ADDITION and WEAPON_SPEED.
			m_callbacks = new onExecute[]
			{
				executeRange,
				executeHealth,
				executeWeaponSpeed,
			};
		}
	
		static public List<StructureModifiers> Templates = null;	
		static public void Init( Dictionary<string, object> config )
		{
			if ( !config.ContainsKey( "structureMods" ) )
			{
				Logger.Crash("config does not contain structureMods data");
			}
			
			Templates = new List<StructureModifiers>();
			var templates = (List<object>)config[ "structureMods" ];
			foreach ( var o in templates )
			{
				var d = (Dictionary<string, object>)o;
				
				var t = new StructureModifiers();
				t.Source			= getPossibleString( d, "Source" );
	        	t.Targets			= getPossibleStringArray( d, "Targets" );
	        	t.Range				= getPossibleFloat( d, "Range" );
	        	t.RangeAddition		= getPossibleFloat( d, "RangeAddition" );
	        	t.HealthAddition	= getPossibleFloat( d, "HealthAddition" );
	        	t.WeaponSpeedBonus	= getPossibleFloat( d, "WeaponSpeedBonus" );
				t.SpeedBonus		= getPossibleFloat( d, "SpeedBonus" );
				t.UseSourceRoot		= getPossibleBool( d, "UseSourceRoot" );
				
				MaxRangeAddition = Mathf.Max( MaxRangeAddition, t.RangeAddition );
				MaxHealthAddition = Mathf.Max( MaxHealthAddition, t.HealthAddition );
				
				Templates.Add( t );
			}
		}
		
		private void executeRange( ref float result )
		{
			result += RangeAddition;
		}
		
		private void executeHealth( ref float result )
		{
			result += HealthAddition;
		}
		
		private void executeWeaponSpeed( ref float result )
		{
			// A zero bonus means unset and is skipped, because multiplying by 0 would wipe out the
			// value. Two templates in range with 0.8 and 0.9 give 1.0 × 0.8 × 0.9 = 0.72.
			if (WeaponSpeedBonus != 0)
				result *= WeaponSpeedBonus;
		}
	
		/// <summary>
		/// Returns the first template in list order. It compares against the upgrade root when
		/// UseSourceRoot is set, otherwise against the exact Id. It returns null when nothing
		/// matches.
		/// </summary>
		static private StructureModifiers getModifier( ObjectTemplate source )
		{
			var root = UpgradeMatrix.getRoot(source.Id);
			
			foreach( var t in Templates )
			{
				if (t.UseSourceRoot)
				{
					if (t.Source == root)
						return t;
				}
				else
				{
					if (t.Source == source.Id)
						return t;
				}
			}
			return null;
		}
		
		static public float getRange(ObjectTemplate source)
		{
			var m = getModifier( source );
			if (m != null)
				return m.Range;
			return 0.0f;
		}
		
		static public float getSpeedBonus(ObjectTemplate source)
		{
			var m = getModifier( source );
			if (m != null)
				return m.SpeedBonus;
			return 0.0f;			
		}

		static public float getHealthAddition(ObjectTemplate source)
		{
			var m = getModifier( source );
			if (m != null)
				return m.HealthAddition;
			return 0.0f;				
		}
		
		/// <summary>
		/// Returns one display number from the first non-zero field, in the order range, health,
		/// weapon speed, speed. WeaponSpeedBonus 0.8 gives 0.2. SpeedBonus 1.2 gives -(1 - 1.2) =
		/// 0.2, and SpeedBonus 0.9 gives -0.1.
		/// </summary>
		static public float getStatValue(ObjectTemplate source)
		{
			var m = getModifier( source );			
			if ( m != null )
			{
				if ( m.RangeAddition != 0 )
					return m.RangeAddition;
				
				if ( m.HealthAddition != 0 )
					return m.HealthAddition;
				
				if ( m.WeaponSpeedBonus != 0 )
					return 1.0f - m.WeaponSpeedBonus;
				
				if ( m.SpeedBonus != 0 )
					return -(1.0f - m.SpeedBonus);
			}
			
			return 0.0f;	
		}
		
		/// <summary>
		/// Uses the same priority order as getStatValue, so the icon and label describe the number
		/// that method returns. The two multiplicative bonuses are flagged as percentages.
		/// </summary>
		static public void getStats( ObjectTemplate source, out string icon, out string label, out bool treatAsPercent )
		{
			icon = string.Empty;
			label = string.Empty;
			treatAsPercent = false;
			
			var m = getModifier( source );			
			if ( m != null )
			{
				if ( m.RangeAddition != 0 )
				{
					icon = "ic_Range";
					label = "ui:objectUpgrade_rangeMod";
				}
				else if ( m.HealthAddition != 0 )
				{
					icon = "ic_Defense";
					label = "ui:objectUpgrade_healthMod";
				}
				else if ( m.WeaponSpeedBonus != 0 )
				{
					icon = "ic_Offense";
					label = "ui:objectUpgrade_weaponSpeedMod";
					treatAsPercent = true;
				}
				else if ( m.SpeedBonus != 0 )
				{
					icon = "ic_Speed";
					label = "ui:objectUpgrade_speedMod";
					treatAsPercent = true;
				}
			}
		}	
		static public bool isModifier( ObjectTemplate source )
		{
			return ( getModifier( source ) != null );
		}
		
		static public float rangeAddition(ObjectTemplate target, Vector3 pos, int sourceId = 0)
		{
			return calculateValue(target, RANGE_ADDITION, pos, 0.0f, sourceId);
		}
		
		static public float healthAddition(ObjectTemplate target, Vector3 pos, int sourceId = 0)
		{
			return calculateValue(target, HEALTH_ADDITION, pos, 0.0f, sourceId);
		}
		
		static public float weaponSpeedBonus(ObjectTemplate target, Vector3 pos, int sourceId = 0)
		{
			// Starts at 1.0, the identity for multiplication, while the additive queries start at
			// 0.
			return calculateValue(target, WEAPON_SPEED, pos, 1.0f, sourceId);
		}
		
		static private float calculateValue(ObjectTemplate target, int callbackIndex, Vector3 pos, float result, int sourceId = 0)
		{
			var targetRoot = UpgradeMatrix.getRoot(target.Id);
			
			foreach( var t in Templates )
			{
				// Targets are compared with the target's upgrade root, not its own Id.
				if (t.Targets == null || Array.IndexOf(t.Targets, targetRoot) < 0)
					// not our target
					continue;
				
				var source = Engine.ObjectManager.instance.getObjectWithCache(t.Source, t.UseSourceRoot);
				if (source == null)
					continue;
				
				// A sourceId of 0 accepts any source instance; any other value limits the effect
				// to that one source.
				if (sourceId == 0 || sourceId == source.GetInstanceID())
				{
					var distance = Vector3.Distance(source.transform.position, pos);
					// The range check is inclusive, so a distance exactly equal to Range still
					// counts.
					if (distance <= t.Range)
					{			
						// Sources that are still under construction contribute nothing.
						if (!units.states.StateDispatcher.isBuilding(source.GetInstanceID()))
							t.m_callbacks[callbackIndex]( ref result );
					}
				}	
			}
			
			return result;
		}
	}
}
