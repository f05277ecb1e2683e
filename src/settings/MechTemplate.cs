/*
 * Loads the player mech definitions under "playerMechs" into a static registry keyed by config id,
 * then calls fillBases, which hands each mech that names a "Base" to UnityUtils.copyFromBase
 * together with that base template. After loading, promoOnReady can shift repair times from an A/B
 * test config. The static helpers build and restyle mech display objects: they attach loadout
 * meshes and weapons, swap to reflective materials while carrying the old textures and colours
 * across, spawn repair drones and toggle an eye flare child. Instance methods report cost, an
 * ability's headline figure and challenge locks, and getHighestForCommandRank walks the upgrade
 * chain.
 */
using System;
using System.Collections.Generic;

using combat;
using fx;
using metaMap;
using units;
using utils;


namespace settings
{
	public class MechTemplate : UnitTemplate
	{
		/// <summary>
		/// Child object name shared by setEyeFlare and removeEyeFlare, so a flare made by one can
		/// be found again by name through either.
		/// </summary>
		private const string EYE_FLARE = "EyeFlare";

		/// <summary>
		/// Filled only by Init, keyed by the "playerMechs" entry key; the 12 is just a starting
		/// capacity.
		/// </summary>
		public static Dictionary<string, MechTemplate> Templates = new Dictionary<string, MechTemplate>( 12 );
		/// <summary>
		/// Maps a mech id to its base mech id. It is only valid while Init runs, and fillBases sets
		/// it back to null.
		/// </summary>
		private static Dictionary<string, string> Bases = null;

		public float[] RepairCostsPerHealth;
        public float[] RepairCostsPerPercentage;
		/// <summary>
		/// Kept private so callers get it only through Cost(), which hands out a modified clone.
		/// </summary>
		private int[] m_cost;
		public string[] Loadout;
		public string Base;
		public int BaseHealth;
		public int RequiredCommandRank;
		public int RequiredTier;
		public int RequiredXP;
		public int RepairTime;
		public int UpgradeTime;
		public int DisplayOrder;
		public int PowerCellRechargeTime;
		public float MaxSpeed;
		public float RotateSpeed;
		public float Acceleration;
		public float BonusDamageAddition;
		public float WeaponRotation;
		public float Scale;
		public float CameraHeight;
		public float DisplayScale;
		public float UIHeight;
		public string SpecialAbility;
		public string Icon;
		public string Pilot;
		public string MarketTexture;
		public string PurchaseTexture;
		public string PurchaseTemplate;
		public string Texture;
		public string LUTMesh;
		public string Desc;
		public string Info;
		public string SelectSFX;
		public string BaseSkin;
		public string InvasionMarker;
		public string RequiredChallenge;
		public bool Locked;
		public UnityEngine.Vector3 PortraitOffset;

		/// <summary>
		/// Must run before any lookup in Templates. It crashes through Logger.Crash when
		/// "playerMechs" is missing, then builds one template for each entry before it resolves any
		/// base.
		/// </summary>
		public static void Init(Dictionary<string, object> config)
		{
			if (!config.ContainsKey("playerMechs")) {
				Logger.Crash("config does not contain mech data");
			}

			// Recreated on every call, because fillBases leaves it null after the previous load.
			Bases = new Dictionary<string, string>( 32 );

			Dictionary<string, object> list = (Dictionary<string, object>)config["playerMechs"];
			// Each entry is taken as object and cast back to KeyValuePair<string, object>; the
			// value must itself be a string-keyed dictionary.
			foreach (object obj in list) {
				KeyValuePair<string, object> pairs = (KeyValuePair<string, object>)obj;

				Dictionary<string, object> json = (Dictionary<string, object>)pairs.Value;

				MechTemplate temp = new MechTemplate();
				temp.Id = pairs.Key;
				temp.Base = SettingsReader.getPossibleString(json, "Base");
				temp.Name = SettingsReader.getPossibleString(json, "Name");
				temp.Desc = SettingsReader.getPossibleString(json, "Desc");
				temp.Info = SettingsReader.getPossibleString(json, "Info");
				temp.SelectSFX = SettingsReader.getPossibleString(json, "SelectSFX");
				temp.BaseSkin = SettingsReader.getPossibleString(json, "BaseSkin");
				temp.InvasionMarker = SettingsReader.getPossibleString(json, "InvasionMarker");
				temp.m_cost = SettingsReader.getPossibleResources(json, "Cost");
				temp.RequiredCommandRank = SettingsReader.getPossibleInt(json, "RequiredCommandRank");
				temp.RequiredChallenge = SettingsReader.getPossibleString(json, "RequiredChallenge");
				temp.RequiredTier = SettingsReader.getPossibleInt(json, "RequiredTier");
				temp.RequiredXP = SettingsReader.getPossibleInt(json, "RequiredXP");
				temp.BaseHealth = SettingsReader.getPossibleInt(json, "BaseHealth");
				temp.MaxSpeed = SettingsReader.getPossibleFloat(json, "MaxSpeed");
				temp.RotateSpeed = SettingsReader.getPossibleFloat(json, "RotateSpeed");
				temp.Acceleration = SettingsReader.getPossibleFloat(json, "Acceleration");
				temp.BonusDamageAddition = SettingsReader.getPossibleFloat(json, "BonusDamageAddition");
				temp.Loadout = SettingsReader.getPossibleStringArray(json, "Loadout");
				temp.SpecialAbility = SettingsReader.getPossibleString(json, "SpecialAbility");
				temp.DeathFX = SettingsReader.getPossibleString(json, "DeathFX");
				temp.DeathSFX = SettingsReader.getPossibleString(json, "DeathSFX");
				temp.Template = SettingsReader.getPossibleString(json, "Template");
				temp.Icon = SettingsReader.getPossibleString(json, "Icon");
				temp.Pilot = SettingsReader.getPossibleString(json, "Pilot");
				temp.MarketTexture = SettingsReader.getPossibleString(json, "MarketTexture");
				temp.PurchaseTexture = SettingsReader.getPossibleString(json, "PurchaseTexture");
				temp.PurchaseTemplate = SettingsReader.getPossibleString(json, "PurchaseTemplate");
				temp.Texture = SettingsReader.getPossibleString(json, "Texture");
				temp.LUTMesh = SettingsReader.getPossibleString(json, "LUTMesh");
                temp.RepairCostsPerHealth = SettingsReader.getPossibleFloatArray(json, "RepairCostsPerHealth");
				temp.RepairCostsPerPercentage = SettingsReader.getPossibleFloatArray(json, "RepairCostsPerPercentage");
				temp.RepairTime = SettingsReader.getPossibleInt(json, "RepairTime");
				temp.UpgradeTime = SettingsReader.getPossibleInt(json, "UpgradeTime");
				temp.DisplayOrder = SettingsReader.getPossibleInt(json, "DisplayOrder");
				temp.PowerCellRechargeTime = SettingsReader.getPossibleInt(json, "PowerCellRechargeTime");
				temp.WeaponRotation = SettingsReader.getPossibleFloat(json, "WeaponRotation");
				temp.Scale = SettingsReader.getPossibleFloat(json, "Scale");
				temp.CameraHeight = SettingsReader.getPossibleFloat(json, "CameraHeight");
				temp.DisplayScale = SettingsReader.getPossibleFloat(json, "DisplayScale");
				temp.UIHeight = SettingsReader.getPossibleFloat(json, "UIHeight");
				temp.DevOnly = SettingsReader.getPossibleBool(json, "DevOnly");
				temp.Locked = SettingsReader.getPossibleBool(json, "Locked");
				temp.PortraitOffset = SettingsReader.getPossibleVector3(json, "PortraitOffset");

				// The config gives localization keys here; each set key is swapped for its text
				// from the "objects" table, and null fields stay null.
				if (temp.Name != null) {
					temp.Name = Localizer.lookup("objects", temp.Name );
				}

				if (temp.Desc != null) {
					temp.Desc = Localizer.lookup("objects", temp.Desc );
				}

				if (temp.Info != null) {
					temp.Info = Localizer.lookup("objects", temp.Info );
				}

				// Only entries that have a "Base" key are queued for base copying, and the value
				// is stored through ToString.
				if (json.ContainsKey("Base")) {
					Bases[pairs.Key] = json["Base"].ToString();
				}

				// Set on every mech template whatever the config holds.
				temp.NeedsLOS = true;

				Templates[pairs.Key] = temp;
			}

			// Bases are resolved only after the loop, so a base may appear later in the config
			// than the mech that names it.
			fillBases();
		}

		/// <summary>
		/// Adds, not replaces, the "repair_times" A/B value for each template id it contains. For
		/// example, a RepairTime of 60 with an override of 30 becomes 90, and a second call would
		/// add the 30 again.
		/// </summary>
		public static void promoOnReady()
		{
			Dictionary<string, object> repair_times_overrides = PromoSettings.get_ab_test_config( "repair_times" );
			if( repair_times_overrides != null && repair_times_overrides.Count > 0 )
			{
				foreach( KeyValuePair<string, MechTemplate> kvp in Templates )
				{
					if( repair_times_overrides.ContainsKey( kvp.Key ) )
					{
						Templates[kvp.Key].RepairTime += SettingsReader.getPossibleInt( repair_times_overrides, kvp.Key );
					}
				}
			}
		}

		/// <summary>
		/// Returns a clone so callers can change it without touching the shared template. When
		/// RequiredXP is non-zero, index 1 is zeroed: [100, 50, 20] becomes [100, 0, 20].
		/// </summary>
		public int[] Cost()
		{
			int[] copy = (int[])m_cost.Clone();

			// Unlockable mechs get free first level.
			if (RequiredXP != 0) {
				copy[1] = 0;
			}

			return copy;
		}

		/// <summary>
		/// Logs through Logger.Bomb on an unknown name; if Bomb returns, the indexer below throws
		/// KeyNotFoundException.
		/// </summary>
		public static MechTemplate getTemplate(string templateName)
		{
			if (!Templates.ContainsKey(templateName)) {
				Logger.Bomb("No mech template named " + templateName + " found");
			}

			return Templates[templateName];
		}

		/// <summary>
		/// Dresses a real mech from the home player's loadout. Any "Custom" mesh is built first. In
		/// tutorial mode with a target loadout, every "Weapon" component of the tutorial target is
		/// created in place of the player's weapon slot.
		/// </summary>
		public static void applyLoadout(world.Mech mech, UnityEngine.GameObject mechObj, bool testForTutorial)
		{
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

			ComponentTemplate custom;
			Dictionary<string, ComponentTemplate> loadout = player.getMechLoadout(mech, true, false);
			if (loadout.TryGetValue("Custom", out custom)) {
				custom.createMesh(mechObj, mech, false, false);
			}
			if (testForTutorial && combat.CombatState.TutorialTarget != null && combat.CombatState.TutorialTarget.Loadout != null) {
				foreach (string loadoutId in combat.CombatState.TutorialTarget.Loadout) {
					ComponentTemplate componentTemplate = ComponentTemplate.getComponentTemplate(loadoutId);
					if (componentTemplate.Type == "Weapon") {
						Weapon.Create(mechObj, componentTemplate.Weapon, componentTemplate, mech);
					}
				}
			} else {
				ComponentTemplate weapon;
				if (loadout.TryGetValue("Weapon", out weapon)) {
					Weapon.Create(mechObj, weapon.Weapon, weapon, mech);
				}
			}
		}

        /// <summary>
        /// Builds a display object from raw component ids, and ids missing from ComponentTemplates
        /// are skipped. It returns the last weapon component applied, or null when there was none.
        /// </summary>
        public static ComponentTemplate applyLoadout(string[] loadouts, MechTemplate template, UnityEngine.GameObject mechObj, string allianceInsignia = null)
		{
            ComponentTemplate result = null;

            foreach (String loadout in loadouts)
            {
                ComponentTemplate componentTemplate;
                if (ComponentTemplate.ComponentTemplates.TryGetValue(loadout, out componentTemplate))
                {
                    // A null Type is treated as "Custom".
                    if (componentTemplate.Type == null || componentTemplate.Type == "Custom")
                    {
                        componentTemplate.createMesh(mechObj, null, false, false, allianceInsignia);
                        // Runs after each mesh is built, so the first material present at that
                        // moment supplies the textures and colours carried over.
                        switchToReflectiveShader(mechObj);
                    }
                    else if (componentTemplate.Type == "Weapon")
                    {
                        // A throwaway Mech that carries only the template, so Weapon.Create has a
                        // mech to attach to.
                        world.Mech mech = new world.Mech();
                        mech.Template = template;
                        combat.Weapon.Create(mechObj, componentTemplate.Weapon, componentTemplate, mech);

                        result = componentTemplate;
                    }
                    else if (componentTemplate.Type == "Ability" && componentTemplate.LUTIndex != 0)
                    {
                        // A LUTIndex of zero leaves the look unchanged.
                        template.applyLUT(mechObj, componentTemplate.LUTIndex);
                    }
                }
            }

            return result;
		}

		/// <summary>
		/// Resets HipTurretLink to 0 when a MechAnimController is present, then builds the BaseSkin
		/// mesh only when one is configured.
		/// </summary>
		public static void updateDisplayObject(MechTemplate mechTemplate, UnityEngine.GameObject objToDisplay)
		{
            MechAnimController mechControl = objToDisplay.GetComponent<MechAnimController>();

            if( mechControl != null )
            {
                mechControl.HipTurretLink = 0f;
            }

			if (mechTemplate.BaseSkin != null) {
				ComponentTemplate compTemp = ComponentTemplate.getComponentTemplate(mechTemplate.BaseSkin);
				compTemp.createMesh(objToDisplay, null, false, false);
			} 
		}

		public static void removeEyeFlare(UnityEngine.GameObject obj) {
			UnityEngine.Transform eyeFlare = UnityUtils.getTransform(obj, EYE_FLARE);
			if (eyeFlare != null) {
				// DestroyImmediate, so a later getTransform lookup in the same frame no longer
				// finds the flare.
				UnityEngine.Object.DestroyImmediate(eyeFlare.gameObject);
			}
		}

		/// <summary>
		/// When a flare already exists, this only toggles it, and its EyeFlicker too when flicker
		/// is set. Otherwise url is split with SettingsReader.CommaDelimiter: part 0 names the
		/// transform to attach to and part 1 the cached template. With add false and no flare,
		/// nothing happens.
		/// </summary>
		public static void setEyeFlare(string url, UnityEngine.GameObject obj, int layer, bool add, bool flicker) {
			UnityEngine.Transform eyeFlare = UnityUtils.getTransform(obj, EYE_FLARE);
			if (eyeFlare != null) {
				eyeFlare.gameObject.SetActive(add);
				if (flicker) {
					EyeFlicker ef = eyeFlare.gameObject.GetComponent<EyeFlicker>();
					ef.setActive(add);
				} 
			} else {
				String[] parts = url.Split(SettingsReader.CommaDelimiter);
				UnityEngine.Transform eyeStalk = UnityUtils.getTransform(obj, parts[0]);
				if (add) {
					UnityEngine.Object temp = utils.TemplateCache.getTemplate(parts[1]);

					UnityEngine.GameObject flare = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(temp);
					flare.name = EYE_FLARE;
					flare.tag = "fx";
					// A negative layer means the flare takes the eye stalk's layer.
					if (layer >= 0) {
						UnityUtils.SetLayer(flare, layer);
					} else {
						UnityUtils.SetLayer(flare, eyeStalk.gameObject.layer);
					}

					// The transform is parented before it is reset, so the local values below
					// place the flare exactly at the stalk's origin, with no rotation and unit
					// scale.
					flare.transform.parent = eyeStalk;
					flare.transform.position = UnityEngine.Vector3.zero;
					flare.transform.localPosition = UnityEngine.Vector3.zero;
					flare.transform.localRotation = UnityEngine.Quaternion.identity;
					flare.transform.localScale = UnityEngine.Vector3.one;

					UnityUtils.setMaterial(flare, MaterialCache.getMaterial("fx:materials/RigEyeFlare"));

					// Every new flare gets an EyeFlicker, which the toggle path above expects to
					// find when flicker is requested.
					flare.AddComponent<EyeFlicker>();
				}
			}
		}

		/// <summary>
		/// Crashes when a named base id is not a loaded template. Otherwise each pair is applied in
		/// the dictionary's enumeration order.
		/// </summary>
		private static void fillBases()
		{
			foreach (KeyValuePair<string, string> pair in Bases) {
				if (!Templates.ContainsKey(pair.Value)) {
					Logger.Crash("no " + pair.Value + " in mech template base");
				}

				UnityUtils.copyFromBase(Templates[pair.Value], Templates[pair.Key]);
			}

			Bases = null; //done with it after this
		}

		/// <summary>
		/// Spawns count drones at obj's position as its children, and a count of 0 returns an empty
		/// list. The renderer array is gathered once, inactive renderers included, and all drones
		/// share it.
		/// </summary>
		public static List<UnityEngine.GameObject> createRepairDrones(UnityEngine.GameObject obj, int count, string template, int lutIndex) {
			List<UnityEngine.GameObject> drones = new List<UnityEngine.GameObject>();

			UnityEngine.GameObject temp = TemplateCache.getTemplate( template );

            UnityEngine.Renderer[] renderers = obj.GetComponentsInChildren<UnityEngine.Renderer>( true );

            // Reciprocal of the parent's local scale, so the parent's scale cancels out. A parent
            // scale of 2 gives 0.5 × 70 = 35 locally, which is 70 in world space if obj has no
            // scaled parent.
            UnityEngine.Vector3 invScale = obj.transform.localScale;
            invScale.x = 1f / invScale.x;
            invScale.y = 1f / invScale.y;
            invScale.z = 1f / invScale.z;

            for ( int i = 0; i < count; ++i )
            {
				UnityEngine.GameObject dr = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(temp, obj.transform.position, UnityEngine.Quaternion.identity);
				dr.transform.parent = obj.transform;
                dr.transform.localScale = invScale * 70.0f;
                RepairDroneBehaviour droneBehaviour = dr.AddComponent<RepairDroneBehaviour>();
                droneBehaviour.DisplayObjectRenderers = renderers;
                droneBehaviour.SetLUT( lutIndex );

				UnityUtils.SetLayer( dr, obj.layer );
				UnityUtils.SetTag( dr, "fx" );
				drones.Add( dr );
            }
			return drones;
		}

		/// <summary>
		/// The original material must be read before setMaterial replaces it. Each texture or
		/// colour is copied only when the old material has that property, so a missing one keeps
		/// the reflective material's default.
		/// </summary>
		public static void switchToReflectiveShader(UnityEngine.GameObject obj) {
            UnityEngine.Material original = utils.UnityUtils.getFirstMaterial(obj, new String[] { "fx", "lut" });
			UnityUtils.setMaterial(obj, utils.MaterialCache.getMaterial("fx:materials/MechReflective"), new String[] { "fx", "lut" });
            if (original.HasProperty("_BaseTex")) {
                UnityUtils.setMaterialTextureValue(obj, "_BaseTex", original.GetTexture("_BaseTex"), new String[] { "fx", "lut" });                
            }
            if (original.HasProperty("_DecalTex")) {
                UnityUtils.setMaterialTextureValue(obj, "_DecalTex", original.GetTexture("_DecalTex"), new String[] { "fx", "lut" });                
            }

            if (original.HasProperty("_ColorBase"))
            {
                UnityUtils.setMaterialColorValue(obj, "_ColorBase", original.GetColor("_ColorBase"), new string[] { "fx", "lut" });
            }
            if (original.HasProperty("_ColorDecalA"))
            {
                UnityUtils.setMaterialColorValue(obj, "_ColorDecalA", original.GetColor("_ColorDecalA"), new string[] { "fx", "lut" });
            }
            if (original.HasProperty("_ColorDecalB"))
            {
                UnityUtils.setMaterialColorValue(obj, "_ColorDecalB", original.GetColor("_ColorDecalB"), new string[] { "fx", "lut" });
            }
		}

        /// <summary>
        /// Unlike switchToReflectiveShader, it copies all five properties without HasProperty
        /// checks. It also sets _LUTIndex as a float and the circuit textures, which are passed
        /// only the "fx" filter.
        /// </summary>
        public static void switchToReflectiveRepairShader(UnityEngine.GameObject obj, int lutIndex)
        {
            UnityEngine.Material original = utils.UnityUtils.getFirstMaterial(obj, new String[] { "fx", "lut" });
            UnityUtils.setMaterial(obj, utils.MaterialCache.getMaterial( "fx:materials/MechReflectiveRepair" ), new String[] { "fx", "lut" });

            UnityUtils.setMaterialTextureValue(obj, "_BaseTex", original.GetTexture("_BaseTex"), new String[] { "fx", "lut" });
            UnityUtils.setMaterialTextureValue(obj, "_DecalTex", original.GetTexture("_DecalTex"), new String[] { "fx", "lut" });

            UnityUtils.setMaterialColorValue(obj, "_ColorBase", original.GetColor("_ColorBase"), new string[] { "fx", "lut" });
            UnityUtils.setMaterialColorValue(obj, "_ColorDecalA", original.GetColor("_ColorDecalA"), new string[] { "fx", "lut" });
            UnityUtils.setMaterialColorValue(obj, "_ColorDecalB", original.GetColor("_ColorDecalB"), new string[] { "fx", "lut" });

            UnityUtils.setMaterialFloatValue( obj, "_LUTIndex", (float)lutIndex, new string[] { "fx", "lut" } );
            UnityUtils.setMaterialTextureValue( obj, "_Circuits", TextureCache.getTexture( "fx:textures/Circuits" ), new string[] { "fx" });
            UnityUtils.setMaterialTextureValue( obj, "_CircuitGradient", TextureCache.getTexture( "UI/UITouchGradient" ), new string[] { "fx" });
        }

		/// <summary>
		/// Picks a label and a figure by the prefix of SpecialAbility, and the first matching
		/// prefix wins. When no prefix matches, the ref arguments keep the caller's values.
		/// </summary>
		public void AbilityDamage(ref float amount, ref string text)
		{
			SpecialAbilityTemplate template = SpecialAbilityTemplate.getTemplate(SpecialAbility);


			if (SpecialAbility.StartsWith("DrunkMissiles")) {
				text = Localizer.lookup("ui:mechInfo_missileDamage");
				// The damage of the ability's own weapon is used as it stands.
				amount = template.getWeapon().Damage;
			} else if (SpecialAbility.StartsWith("Dash")) {
				text = Localizer.lookup("ui:mechInfo_dashDamage");

				//Calculating using only base weapon since we dont have a mech
				amount = template.getDamage(null);
			} else if (SpecialAbility.StartsWith("CuttingLaser")) {
				text = Localizer.lookup("ui:mechInfo_laserDamage");

				//Calculating using only base weapon since we dont have a mech
				amount = template.getDamage(null);
			} else if (SpecialAbility.StartsWith("Drones")) {
				// Drones report the DPS of the drone enemy's weapon, found through the ability's
				// Template id.
				EnemyTemplate drone = EnemyTemplate.Templates[template.Template];
				combat.WeaponTemplate weapon = combat.WeaponTemplate.Templates[drone.Weapon];

				text = Localizer.lookup("ui:mechInfo_droneDamage");

				amount = weapon.DPS();
			} else if (SpecialAbility.StartsWith("Shield")) {
				text = Localizer.lookup("ui:mechInfo_shield");

				// Assumes a "Shield" ability's template is a ShieldSpecialAbilityTemplate and
				// reports its HitPoints.
				ShieldSpecialAbilityTemplate shield = template as ShieldSpecialAbilityTemplate;
				amount = shield.HitPoints;
			}
			else if ( SpecialAbility.StartsWith( "Blink" ) )
			{
				text = Localizer.lookup("ui", "mechInfo_blink");

				amount = template.getDamage( null );
			}
		}

		/// <summary>
		/// Does nothing without a LUTMesh. Otherwise it looks up that child transform by name and
		/// sets the LUT on it.
		/// </summary>
		public void applyLUT(UnityEngine.GameObject obj, int lutIndex)
		{
			if (this.LUTMesh != null) {
				UnityEngine.Transform lutTransform = UnityUtils.getTransform(obj, this.LUTMesh);
				UnityUtils.SetLUTOnMesh(lutTransform.gameObject, lutIndex);
			}
		}

		/// <summary>
		/// True only when a challenge is required and the home player's metadata has not completed
		/// it.
		/// </summary>
		public bool isChallengeLocked() {
			if (RequiredChallenge != null) {
				MetaData metaData = MetaData.getMetaData(world.UserSerialization.ELocation.Home);
				if (!metaData.completedChallenge(RequiredChallenge)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Follows UpgradeMatrix.getNext from templateId, and the start template's own rank is not
		/// checked. It stops at the chain's end, when the next lookup gives the same template, or
		/// before the first step whose RequiredCommandRank exceeds commandRank. For A(1)→B(3)→C(5)
		/// at rank 4 it returns B.
		/// </summary>
		public static MechTemplate getHighestForCommandRank(string templateId, int commandRank) {
			MechTemplate last = Templates[templateId];
			while (true) {
				string next = UpgradeMatrix.getNext(last.Id);
				MechTemplate nextTemplate = Templates[next];
				if (nextTemplate == last) {
					return nextTemplate;
				} else if (nextTemplate.RequiredCommandRank > commandRank) {
					return last;
				}

				last = nextTemplate;
			}
			
		}
	}
}
