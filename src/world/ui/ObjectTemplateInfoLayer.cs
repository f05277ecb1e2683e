/*
 * Builds the information popup for an object template. init turns on the item camera, fills up to
 * four progress bars and spawns the 3D display models, which update spins each frame. Every bar
 * compares three templates: DisplayTemplate (dt), which subclasses may redirect, the current
 * Template, and the final upgrade from UpgradeMatrix.getFinal, which sets the bar's maximum.
 * setBars picks one branch by template kind: power, waves, weapon, collection multiplier, command
 * ship, support powers, hangar, or resource and cap producers. deinit empties the model list,
 * turns the camera off, clears the static ACTIVE flag and then runs the optional close callback.
 */
using utils;
using settings;
using UnityEngine;
using System.Collections.Generic;
using Engine;
using combat;
using units;

namespace world.ui
{
	// world. info layer for generic template
	public class ObjectTemplateInfoLayer : Engine.InfoLayer 
	{
		/// <summary>
		/// Callback type for m_onClosed, invoked with no arguments as the last step of deinit.
		/// </summary>
		public delegate void OnEvent();

		/// <summary>
		/// Static, so one flag is shared by every instance: init sets it true and deinit sets it
		/// false, and nothing counts how many layers are open.
		/// </summary>
		public static bool ACTIVE = false;

		/// <summary>
		/// World position of a placed object; when it is not Vector3.zero and ShowNext is false,
		/// setBars adds structure modifier bonuses to the health, weapon speed and range bars.
		/// </summary>
		public Vector3 Position = Vector3.zero;
		/// <summary>
		/// Copied to ObjectInfoController.Position in getController.
		/// </summary>
		public float ZPosition = 0;
		/// <summary>
		/// Only read for command ship templates, where createDisplayObjects swaps the model's
		/// materials.
		/// </summary>
		public bool IsScout = false;

		ObjectTemplate m_template = null;
		/// <summary>
		/// Models created by this popup. update spins all of them, and the hangar branch of setBars
		/// reads entries by index to lock slots.
		/// </summary>
		List<GameObject> m_displayObjects;
		ObjectLocalRotator m_rotator;
		OnEvent m_onClosed = null;
		/// <summary>
		/// Forwarded to the controller as FromBuildMenu.
		/// </summary>
		bool m_fromBuildMenu;

		/// <summary>
		/// Uses a caller-supplied description, passes no info text or target to the base, and sets
		/// no close callback.
		/// </summary>
		public ObjectTemplateInfoLayer(ObjectTemplate template, string desc, bool buildMenu, int layer):
			base(template.Name,desc,null,layer,null)
		{
			m_rotator = new ObjectLocalRotator();
			m_template = template;
			m_fromBuildMenu = buildMenu;
			m_onClosed = null;
		}

		/// <summary>
		/// Takes the description and info text from the template and stores a callback that deinit
		/// runs after teardown.
		/// </summary>
		public ObjectTemplateInfoLayer(ObjectTemplate template, bool buildMenu, OnEvent onClosed, int layer, GameObject target):
			base(template.Name,template.Desc,template.Info,layer,target)
		{
			m_rotator = new ObjectLocalRotator();
			m_template = template;
			m_fromBuildMenu = buildMenu;
			m_onClosed = onClosed;
		}

		/// <summary>
		/// Adds an ObjectInfoController to the popup and copies the current Template (not
		/// DisplayTemplate), the build-menu flag, ZPosition and the layer onto it.
		/// </summary>
		override protected InfoController getController(GameObject popup) 
		{ 
			ObjectInfoController oic = popup.AddComponent<ObjectInfoController>();
			oic.Template = Template;
			oic.FromBuildMenu = m_fromBuildMenu;
			oic.Position = ZPosition;
			oic.setLayer(Layer);
			return oic;
		}

		public override void init()
		{
			base.init();
			ACTIVE = true;
			// The same layer test is repeated in deinit so the camera mode enabled here is the one
			// disabled there.
			NGUIUtils.enableItemCamera(Screen.layer  == NGUIUtils.LAYER_FOREGROUND, true);
			m_displayObjects = new List<GameObject>(8);

			// setBars runs before createDisplayObjects, so unlock items added by addUpgrades come
			// first in m_displayObjects. The hangar lock loop's indices therefore point at those
			// items and not at the main model.
			setBars();
			createDisplayObjects();
		}

		/// <summary>
		/// While previewing the next level, command ships and hangars return no description;
		/// setBars fills their unlock area instead.
		/// </summary>
		protected override string Desc 
		{ 
			get 
			{ 
				if(ShowNext)
				{
					if(Template is CommandShipObjectTemplate || Template is HangarObjectTemplate)
						return null;
				}
				return base.Desc;
			} 
		}

		public override void update(float time) 
		{
			base.update(time);
			// Templates flagged NoDisplaySpin keep their models still.
			if(!m_template.NoDisplaySpin)
				m_rotator.update(m_displayObjects);
		}

		public override void deinit() 
		{ 
			// If Screen is null nothing is torn down: ACTIVE stays set and the close callback is
			// not run.
			if(Screen == null)
				return;
			if(m_displayObjects != null)
				m_displayObjects.Clear();
			m_displayObjects = null;
			m_rotator = null;

			base.deinit();
			NGUIUtils.enableItemCamera(Screen.layer  == NGUIUtils.LAYER_FOREGROUND, false);
			ACTIVE = false;

			// Runs last, after ACTIVE has been cleared.
			if(m_onClosed != null)
				m_onClosed();
		}

		protected ObjectTemplate Template { get { return m_template; } }
		/// <summary>
		/// Equals Template here; subclasses can override it and ShowNext to compare another level
		/// against Template.
		/// </summary>
		protected virtual ObjectTemplate DisplayTemplate { get { return m_template; } }
		protected virtual bool ShowNext { get { return false; } }

		protected void setBars()
		{
			// The last template in this object's upgrade chain; its values are the right-hand
			// maximum of most bars.
			string final = UpgradeMatrix.getFinal(m_template.Id);
			ObjectTemplate final_template = ObjectTemplate.getTemplate(final);
			// build menu: this for the next upgrade
			// where as... in build menu: this() is the shown upgrade, and base() is the final
			ObjectTemplate dt = DisplayTemplate;

			bool next = ShowNext;

			// Boosts count as amount holders, so like them they get no health bar.
			bool has_amounts 	= dt.hasAmounts() || dt.isBoost();
			bool is_power 		= dt.isPower();

			// The four bars are found by name under Screen and all hidden first, so any bar a
			// branch does not fill stays hidden.
			GameObject[] bars = new GameObject[]{
				UnityUtils.getTransform(Screen,"1 Progress Bar").gameObject,
				UnityUtils.getTransform(Screen,"2 Progress Bar").gameObject,
				UnityUtils.getTransform(Screen,"3 Progress Bar").gameObject,
				UnityUtils.getTransform(Screen,"4 Progress Bar").gameObject
			};
			// info gives frames of references
			foreach(GameObject bar in bars)
				bar.SetActive(false);

			if(!has_amounts && !is_power)
			{
				// The maximum adds the largest possible structure health bonus so a boosted value
				// still fits. For example, final health 500 plus a maximum addition of 100 gives a
				// bar maximum of 600.
				float fh = final_template.BaseHealth + StructureModifiers.MaxHealthAddition;
				float th = this.Template.BaseHealth;

				float structure_addition = 0;
				NGUIUtils.setLabel(bars[0],"Label Header",Localizer.lookup("ui:objectUpgrade_healthLabel"));
				// Bonuses apply only when viewing a placed object, never in the next-level
				// preview.
				if(!next && Position != Vector3.zero)
				{
					structure_addition = StructureModifiers.healthAddition(Template, Position, 0);
				}
				// Example: base health 200 with an addition of 50 gives th 250. The label gets
				// value1 "250" and value2 "50", and the bonus part is tinted by
				// setToModifiedColor.
				if(structure_addition != 0)
				{
					th += structure_addition;
					Dictionary<string, string> script = Localizer.sub("value1", Mathf.RoundToInt(th).ToString())
						.add("value2",Mathf.RoundToInt(structure_addition).ToString());
					string add = Localizer.lookup("ui:genericModifiedValueAddition", script);
					NGUIUtils.showInfoBars(bars[0],(float)dt.BaseHealth,th,fh, "ic_Defense", add, true);
					setToModifiedColor(bars[0]);
				}
				else
				{
					NGUIUtils.showInfoBars(bars[0],(float)dt.BaseHealth,th,fh, "ic_Defense", next);
				}
			}

			// The branches form one else-if chain, so a power shows only its own bars, starting at
			// bar 0.
			if(is_power)
			{
				setPowerBars(bars, Template, dt, next);
			}
			else if(dt.Waves != null)
			{
				// Only the first wave of each template is compared: w1 from the final template, w2
				// from the displayed one, w3 from the current one. Its unit's health goes on bar 1
				// and its weapon's DPS on bar 2.
				SpawnWavesSettings w1 = SpawnWavesSettings.Templates[final_template.Waves[0]];
				SpawnWavesSettings w2 = SpawnWavesSettings.Templates[dt.Waves[0]];
				SpawnWavesSettings w3 = SpawnWavesSettings.Templates[Template.Waves[0]];

				EnemyTemplate t1 = EnemyTemplate.Templates[w1.Unit];
				EnemyTemplate t2 = EnemyTemplate.Templates[w2.Unit];
				EnemyTemplate t3 = EnemyTemplate.Templates[w3.Unit];

				WeaponTemplate wt1 = WeaponTemplate.Templates[t1.Weapon];
				WeaponTemplate wt2 = WeaponTemplate.Templates[t2.Weapon];
				WeaponTemplate wt3 = WeaponTemplate.Templates[t3.Weapon];

				Dictionary<string,string> scriptSub = Localizer.sub("value",next ? t3.Name : t2.Name);
				NGUIUtils.setLabel(bars[1],"Label Header",Localizer.lookup("ui:objectUpgrade_unitHealth",scriptSub)); 
				NGUIUtils.showInfoBars(bars[1],t2.BaseHealth,t3.BaseHealth, t1.BaseHealth, "ic_Defense", next);

				// damage
				NGUIUtils.setLabel(bars[2],"Label Header",Localizer.lookup("ui:objectUpgrade_unitDamage",scriptSub)); 
				NGUIUtils.showInfoBars(bars[2],wt2.DPS(),wt3.DPS(), wt1.DPS(), "ic_Offense", next);
			}
			else if(dt.Weapon != null)
			{
				WeaponTemplate wt1 = WeaponTemplate.Templates[final_template.Weapon];
				WeaponTemplate wt2 = WeaponTemplate.Templates[dt.Weapon];
				WeaponTemplate wt3 = WeaponTemplate.Templates[Template.Weapon];

				// b is the next free bar. It starts at 1 because bar 0 holds health, and each
				// optional stat advances it, so at most bars 1 to 3 are used here.
				int b = 1;

				// Damage-over-time weapons show initial Damage instead of DPS, and a
				// damage-over-time bar instead of range.
				bool is_dot = (wt2.DamageOverTime != 0);

				// for disable taking up the damage bar
				if(wt2.DisableAmount != 0)
				{
					NGUIUtils.setLabel(bars[b],"Label Header",Localizer.lookup("ui","objectUpgrade_disableLabel")); 
					NGUIUtils.showInfoBars(bars[b],wt2.ShotTime,wt3.ShotTime, wt1.ShotTime, "ic_Timer", next);
				}
				else if(dt is BeamReflectorObjectTemplate)
				{
					NGUIUtils.setLabel(bars[b],"Label Header",Localizer.lookup("ui","objectUpgrade_reflectLabel")); 
					// IS_PERCENT is set on shared NGUIUtils state before the call. Percent is
					// stored as a fraction, so 0.25 is shown as 25.
					NGUIUtils.IS_PERCENT = true;
					NGUIUtils.showInfoBars(bars[b],(dt as BeamReflectorObjectTemplate).Percent*100f,(Template as BeamReflectorObjectTemplate).Percent*100f,
						(final_template as BeamReflectorObjectTemplate).Percent*100f, "ic_Offense", next);
				}
				else
				{
					NGUIUtils.setLabel(bars[b],"Label Header", Localizer.lookup("ui", is_dot ? "objectUpgrade_initialDamageLabel" : "objectUpgrade_damageLabel")); 
					// apply the global damage structure bonus
					float base_speed = 1f;
					// A base_speed of 1 is treated as no bonus. Otherwise global_speed = (1 -
					// base_speed) * 100; for example, 0.8 gives 20 as value2. Both the current and
					// final DPS are computed with the same base_speed.
					if(!next && Position != Vector3.zero)
					{
						base_speed = StructureModifiers.weaponSpeedBonus(Template, Position, 0);
					}

					if(base_speed != 1)
					{
						float global_speed = (1f - base_speed)*100f;
						float orig = wt3.DPS(base_speed);
						
						Dictionary<string, string> script = Localizer.sub("value1", Mathf.RoundToInt(orig).ToString())
							.add("value2",Mathf.RoundToInt(global_speed).ToString());
						string add = Localizer.lookup("ui:genericModifiedValuePercent", script);
						NGUIUtils.showInfoBars(bars[b],wt2.DPS(),orig, wt1.DPS(base_speed), "ic_Offense", add, true);
						setToModifiedColor(bars[b]);
					}
					else if(is_dot)
					{
						NGUIUtils.showInfoBars(bars[b],wt2.Damage,wt3.Damage, wt1.Damage, "ic_Offense", next);
					}
					else
					{
						NGUIUtils.showInfoBars(bars[b],wt2.DPS(),wt3.DPS(), wt1.DPS(), "ic_Offense", next);
					}
				}
				++b;
				
				// This test reads the current weapon wt3, while the disable and damage-over-time
				// tests read the displayed weapon wt2.
				if(wt3.ShieldDamage != 0)
				{
					NGUIUtils.setLabel(bars[b],"Label Header",Localizer.lookup("ui","objectUpgrade_shieldDamageLabel")); 
					NGUIUtils.showInfoBars(bars[b],wt2.ShieldDamage,wt3.ShieldDamage, wt1.ShieldDamage, "ic_Offense", next);
					++b;
				}
				
				if(is_dot)
				{
					NGUIUtils.setLabel(bars[b],"Label Header",Localizer.lookup("ui","objectUpgrade_damageOverTimeLabel")); 
					NGUIUtils.showInfoBars(bars[b],wt2.DamageOverTime,wt3.DamageOverTime, wt1.DamageOverTime, "ic_Offense", next);
				}
				else
				{
					// Unlike the other bars, the range maximum does not come from the final
					// template. It is the longest range of any weapon plus the largest range
					// addition, so all weapons share one scale.
					float longest = WeaponTemplate.LongestRange + StructureModifiers.MaxRangeAddition;

					float rf = wt3.MaxRange;
					float rt = wt2.MaxRange;

					float structure_addition = 0;
					NGUIUtils.setLabel(bars[b],"Label Header",Localizer.lookup("ui","objectUpgrade_rangeLabel")); 
					if(!next && Position != Vector3.zero)
					{
						structure_addition = StructureModifiers.rangeAddition(Template, Position, 0);
					}
					if(structure_addition != 0)
					{
						rf += structure_addition;

						// Range values are shown to one decimal place. For example, a range of 12
						// with an addition of 1.5 shows "13.5" and "1.5".
						Dictionary<string, string> script = Localizer.sub("value1", TextUtils.DecimalPlaces(rf, 1).ToString())
							.add("value2",TextUtils.DecimalPlaces(structure_addition, 1).ToString());
						string add = Localizer.lookup("ui", "genericModifiedValueAddition", script);
						NGUIUtils.showInfoBars(bars[b],rt,rf, longest,"ic_Range", add, true);					
						setToModifiedColor(bars[b]);
					}
					else
					{
						NGUIUtils.showInfoBars(bars[b],rt,rf, longest,"ic_Range", next);
					}
				}
			}
			else if(dt.CollectionMultiplier != null)
			{
				// Only the first collection multiplier entry is compared.
				NGUIUtils.setLabel(bars[1],"Label Header",Localizer.lookup("ui:objectUpgrade_collectionMultiplier"));
				NGUIUtils.showInfoBars(bars[1],(float)dt.CollectionMultiplier[0],(float)Template.CollectionMultiplier[0],(float)final_template.CollectionMultiplier[0],
					"ic_Ability", next);
			}
			else if(dt is CommandShipObjectTemplate)
			{
				// Upgrade levels start at 1, hence the -1 when indexing ResourceCaps and XpCaps.
				// Bars 1 to 3 show the two resource caps and the XP cap; index -1 selects the XP
				// icon.
				int ll = UpgradeMatrix.getLevel(dt.Id);
				int[] lr = Settings.ResourceCaps[ll - 1];
				
				int nl = UpgradeMatrix.getLevel(Template.Id);
				int[] nr = Settings.ResourceCaps[nl - 1];
				
				int fl = UpgradeMatrix.getLevel(final_template.Id);
				int[] fr = Settings.ResourceCaps[fl - 1];
				
				NGUIUtils.setLabel(bars[1],"Label Header",Localizer.lookup("ui","objectUpgrade_resource0")); 
				NGUIUtils.showInfoBars(bars[1], lr[0], nr[0], fr[0], UnityUtils.resourceIcon(0), next, 0);
				
				NGUIUtils.setLabel(bars[2],"Label Header",Localizer.lookup("ui","objectUpgrade_resource1")); 
				NGUIUtils.showInfoBars(bars[2],lr[1],nr[1], fr[1], UnityUtils.resourceIcon(1), next, 1);
				
				NGUIUtils.setLabel(bars[3],"Label Header",Localizer.lookup("ui","objectUpgrade_xpCap")); 
				NGUIUtils.showInfoBars(bars[3],Settings.XpCaps[ll-1],Settings.XpCaps[nl-1], Settings.XpCaps[fl-1],UnityUtils.resourceIcon(-1), next, -1);

				// The preview lists templates whose RequiredCommandShipLevel equals the current
				// template's level, at most four of them.
				if (next)
				{
					NGUIUtils.setLabel(Screen, "Subheader 2", Localizer.lookup("ui","objectUpgrade_unlocksHeader"));
					int cmdShipLevel = UpgradeMatrix.getLevel(Template.Id);
					addUpgrades(Screen, getCommandShipUpgrades(cmdShipLevel), m_displayObjects, new UnityEngine.Vector3(0, -20, 0), 0.6f, getObjectLayer(), 4);
				}
			}
			else if(dt is SupportPowersObjectTemplate )
			{
				// Compares the power queue size across the displayed, current and final levels.
				int l = ((SupportPowersObjectTemplate)dt).QueueSize;
				int n = ((SupportPowersObjectTemplate)Template).QueueSize;
				int f = ((SupportPowersObjectTemplate)final_template).QueueSize;

				NGUIUtils.setLabel(bars[1],"Label Header",Localizer.lookup("ui","objectUpgrade_powerQueue")); 
				NGUIUtils.showInfoBars(bars[1],l,n, f,"ic_Ability", next, 0);
			}
			else if(dt is HangarObjectTemplate )
			{
				int l = ((HangarObjectTemplate)dt).RigSlots;
				int n = ((HangarObjectTemplate)Template).RigSlots;
				int f = ((HangarObjectTemplate)final_template).RigSlots;
				
				NGUIUtils.setLabel(bars[1],"Label Header",Localizer.lookup("ui","objectInfo_hangarRigs")); 
				NGUIUtils.showInfoBars(bars[1],l, n, f, "ic_Slot", next);

				// The next-level preview opens the sub panel with the hangar description and lays
				// out six copies of the mech slot template, limited to f slots. Slots from n up to
				// f-1 are then locked. For example, n = 2 and f = 6 locks items 2 to 5.
				if(next)
				{
					Transform sub = UnityUtils.getTransform(Screen,"SubPanel 2");
					UIPanel panel = sub.GetComponent<UIPanel>();
					panel.topAnchor.absolute = -215;
					sub.gameObject.SetActive(true);
					NGUIUtils.setLabel(sub.gameObject,"Label Body 3", Localizer.lookup("objects","Hangar_desc"));
					NGUIUtils.setLabel(sub.gameObject,"Label Body 4", string.Empty);

					NGUIUtils.setLabel(Screen, "Subheader 2", Localizer.lookup("ui","objectUpgrade_unlocksHeader"));
					ObjectTemplate mech = ObjectTemplate.Templates["mechSlotUnlock01"];
					List<ObjectTemplate> mechs = new List<ObjectTemplate>(){mech,mech,mech,mech,mech,mech};
					addUpgrades(Screen, mechs, m_displayObjects, new UnityEngine.Vector3(0, -35, 0), 0.35f, getObjectLayer(), f);

					// lock slots not yet unlocked
					for(int i = n; i < f; ++i)
						m_displayObjects[i].setLockedShader(true);
				}
			}
			else
			{
				// Resource producers get a rate bar and a capacity bar. Capacity is the sum of the
				// first two resource entries (numResources).
				float per_hour = Template.resourcesPerHour();
				if(per_hour != 0)
				{
					int ridx = m_template.getResourceIndex();
					string icon = UnityUtils.resourceIcon(ridx);
					
					NGUIUtils.setLabel(bars[1],"Label Header",Localizer.lookup("ui:objectUpgrade_resourcesLabel")); 
					NGUIUtils.showInfoBars(bars[1],dt.resourcesPerHour(), per_hour, final_template.resourcesPerHour(), "ic_Timer", next);
					
					NGUIUtils.setLabel(bars[2],"Label Header",Localizer.lookup("ui:objectUpgrade_maxResourcesLabel")); 
					NGUIUtils.showInfoBars(bars[2], numResources(dt), numResources(Template), numResources(final_template), icon, next, ridx);
					
					
				}
				else
				{
					// The modifier bar is nested in this check, so a template with no cap entries
					// gets no modifier bar either.
					List<CapTemplate.CapInfo> cap_infos = CapTemplate.getCapInfo(dt, true);
					if(cap_infos.Count > 0)
					{
						int idx = 0;
						int bar_idx = 1;
						foreach(CapTemplate.CapInfo ci in cap_infos)
						{
							NGUIUtils.setLabel(bars[bar_idx],"Label Header", ci.Template.Name); 
							// Each cap bar shows its own entry's amounts, header and icon; the
							// loop stops at bar 2 so that bar 3 stays
							// free for the modifier stat.
							NGUIUtils.showInfoBars(bars[bar_idx],ci.Amount, 
							                       next ? ci.NextAmount : ci.Amount, 
							                       ci.MaxAmount, ci.Template.Icon, next);
							++idx;
							++bar_idx;
							if(bar_idx >= 3) break;
						}
						if(StructureModifiers.isModifier(Template))
						{
							// gather the stats
							float value = StructureModifiers.getStatValue(Template);
							float base_value = StructureModifiers.getStatValue(dt);
							float orig_value = StructureModifiers.getStatValue(final_template);
							string icon = string.Empty;
							string desc = string.Empty;
							bool percent = false;
							StructureModifiers.getStats(Template, out icon, out desc, out percent);

							NGUIUtils.setLabel(bars[bar_idx],"Label Header",Localizer.lookup(desc)); 
							// percent_base_value = base_value / value * 100. For example, base 0.1
							// with value 0.2 shows "20%" with 50.
							if(next && percent)
							{
								string percent_final_value = Localizer.lookup("ui","genericPercent",
								                                              Localizer.sub("value",Mathf.RoundToInt(value*100).ToString()));
								float percent_base_value = base_value / value;
								percent_base_value *= 100f;
								Dictionary<string, string> script = Localizer.sub("value1", percent_final_value)
									.add("value2",Mathf.RoundToInt(percent_base_value).ToString());
								string valueandPercent = Localizer.lookup("ui","genericValueAndPercent", script);
								NGUIUtils.showInfoBars(bars[bar_idx],base_value, value, orig_value, icon, valueandPercent, next);
							}
							else if(percent)
							{
								string pv = Localizer.lookup("ui","genericPercent",Localizer.sub("value",Mathf.RoundToInt(value*100).ToString()));
								NGUIUtils.showInfoBars(bars[bar_idx],base_value, value, orig_value, icon, pv, next);
							}
							else
								NGUIUtils.showInfoBars(bars[bar_idx],base_value, value, orig_value, icon, next);
							++bar_idx;
						}
					}
				}
			}
		}

		/// <summary>
		/// Tints the "Foreground Plus" sprite of a bar so the part added by a structure bonus
		/// stands out.
		/// </summary>
		void setToModifiedColor(GameObject bar)
		{
			Transform b = UnityUtils.getTransform(bar,"Foreground Plus");
			UISprite sp = b.GetComponent<UISprite>();
			sp.color = new Color(0.058823537f,0.69803923f,0.9490196f);
		}

		/// <summary>
		/// Static so it can be called without an instance. Bars 0 and 1 hold active time and
		/// cooldown, and each info entry follows from bar 2. So only two entries fit in four bars,
		/// and the value lists must be at least as long as the label list.
		/// </summary>
		public static void setPowerBars(GameObject[] bars, ObjectTemplate template, ObjectTemplate displayTemplate, bool showNext)
		{
			PowerTemplate tt = displayTemplate as PowerTemplate;
			PowerTemplate t = template as PowerTemplate;
			string final = UpgradeMatrix.getFinal(t.Id);
			PowerTemplate ft = settings.PowerTemplate.PowerTemplates[final];

			NGUIUtils.setLabel(bars[0],"Label Header",Localizer.lookup("ui:objectUpgrade_powerActiveTime"));
			NGUIUtils.showInfoBars(bars[0], tt.ActiveTime, t.ActiveTime, ft.ActiveTime, "ic_Timer", showNext);

            // Set on shared NGUIUtils state right before the cooldown bar is shown.
            NGUIUtils.IS_BADPOS = true;
			NGUIUtils.setLabel(bars[1],"Label Header",Localizer.lookup("ui:objectUpgrade_powerCooldown"));
			NGUIUtils.showInfoBars(bars[1], tt.Cooldown, t.Cooldown, ft.Cooldown, "ic_Timer", showNext);

			List<float> tti = tt.infoValues();
			List<float> ti 	= t.infoValues();
			List<float> fti = ft.infoValues();
			List<string> li = tt.infoLabels();
			List<string> ici = tt.infoIcons();
			for(int i=2, c = 0;c < li.Count; ++c)
			{
				NGUIUtils.setLabel(bars[i],"Label Header",li[c]);
				NGUIUtils.showInfoBars(bars[i],tti[c], ti[c], fti[c], ici[c], showNext);
				++i;
			}
		}


		// helpers
		int getObjectLayer()
		{
			// Unlock models use the object layer that matches the popup's layer: UI object for the
			// UI layer, foreground object otherwise.
			return (Screen.layer == NGUIUtils.LAYER_UI) ?
				NGUIUtils.LAYER_UI_OBJECT :
					NGUIUtils.LAYER_FOREGROUND_OBJECT;
		}
		/// <summary>
		/// Wave templates first get one model per wave's enemy at x -280 and y 90 plus that enemy's
		/// UIOffset. Any wave moves yy to -100, so the main model added last sits lower. Scale and
		/// yy are then adjusted by template kind before the main model is placed at (xx, yy, zz).
		/// </summary>
		protected void createDisplayObjects()
		{
			float scale = 1.5f;
			GameObject go;

			float xx = -280f;
			float yy = -40f;
			float zz = -100f;
			Transform p = UnityUtils.getTransform(Screen, "Info Panel");

			if(m_template.Waves != null)
			{
				scale = 1.25f;
				foreach(string wave in m_template.Waves)
				{
					SpawnWavesSettings spawn = SpawnWavesSettings.Templates[wave];
					EnemyTemplate enemy = EnemyTemplate.Templates[spawn.Unit];

					if(enemy.Template != null)
					{
						go = UnityUtils.createDisplayObject(p, enemy.Template, 40f*scale);
						go.SetLayer(NGUIUtils.LAYER_WINDOW);
						go.transform.localPosition = new Vector3(-280, 90 + enemy.UIOffset, zz);
						m_displayObjects.Add(go);
					}
					yy = -100f;
				}
			}

			// Without a model template, only the wave models are shown.
			if(m_template.Template == null)
				return;

			string name = string.Empty;
			bool isapristine = false;
			string template = ObjectTemplate.getTemplateDisplayName(m_template, ref name, ref isapristine);
			if(m_template.hasAmounts())
			{
				scale = 0.9f;
			}
            else if(m_template.isBoost())
            {
                yy = 0f;
            }
			else if(m_template is PowerTemplate)
			{
				scale = 1.3f;
				yy = -80f;
			}
			
			// Powers with a SpeedBoost build their own model and get a fixed tilt instead of the
			// generic display object.
			if(m_template is PowerTemplate && (m_template as PowerTemplate).SpeedBoost != null)
			{
				go = (m_template as PowerTemplate).createDisplayObject(p, scale, NGUIUtils.LAYER_WINDOW);
				go.transform.localRotation = Quaternion.Euler(20,-130,20);
			}
			else
			{
				go = UnityUtils.createDisplayObject(p, template, m_template.DisplayScale * scale);
			}
			go.SetLayer(NGUIUtils.LAYER_WINDOW);

			// Pristine display names switch the model to its Pristine mode and attach a ship
			// through CommandShipModule.
			if(isapristine)
			{
				go.setMode("Pristine");
				units.CommandShipModule.addShipToObject(go, m_template);
			}
			if(m_template is CommandShipObjectTemplate)
			{
				if(IsScout)
				{
					SwitchCommandShipMaterialModule.FindAndReplaceMaterialForCommandShip(go.transform);
				}
			}
			if(m_template is HangarObjectTemplate)
			{
				// The hangar model shows its own upgrade level as a number.
				int fl = UpgradeMatrix.getLevel(m_template.Id);
				go.setNumber(fl);
			}

			go.playAnimation("BuildMenu",true);

			// The template adjusts the model before its final local position is set.
			m_template.buildMenu(go);
			go.transform.localPosition = new Vector3(xx, yy, zz);
			m_displayObjects.Add(go);
		}

		int numResources(ObjectTemplate template)
		{
			// Adds only the first two resource entries.
			int[] res = template.getResources();
			return res[0] + res[1];
		}
		
		List<ObjectTemplate> getCommandShipUpgrades(int level)
		{
			// Scans every registered template, so the result follows the dictionary's enumeration
			// order.
			List<ObjectTemplate> list = new List<ObjectTemplate>();
			foreach(KeyValuePair<string, ObjectTemplate> pair in ObjectTemplate.Templates)
			{
				ObjectTemplate t = pair.Value;
				if(t.RequiredCommandShipLevel == level)
				{
					list.Add(t);
				}
			}
			return list;
		}

		/// <summary>
		/// Clones the first child of the Unlocks table min - 1 times, then fills the slots in order
		/// with models, at most min = Math.Min(max, list.Count). When max exceeds 4, clones are
		/// narrowed to width 100 and horizontal padding is set to 0. Nothing happens for an empty
		/// list.
		/// </summary>
		public static void addUpgrades(GameObject gameObject, List<ObjectTemplate> list, List<GameObject> displayObjects, UnityEngine.Vector3 offset, float scale, int layer, int max = 4)
		{
			if(list.Count > 0)
			{
				Transform unlockParent = gameObject.getTransform("Unlocks");
				unlockParent.gameObject.SetActive(true);
				
				UITable unlocks = unlockParent.GetComponent<UITable>();
				int count = 0;
				// if there are more than 4, match the padding
				int min = Mathf.Min(max, list.Count);
				for(count = 0; count < min - 1; ++count)
				{
					GameObject clone = unlocks.transform.GetChild(0).gameObject.copy();
					if(max > 4)
					{
						// make spacing smaller
						UIWidget w = clone.GetComponent<UIWidget>();
						w.width = 100;
					}
				}
				
				count = 0;
				string name = string.Empty;
				foreach(ObjectTemplate t in list)
				{
					bool isapristine = false;
					// A template with no display name still uses up a slot index, because count
					// advances anyway.
					string template = ObjectTemplate.getTemplateDisplayName(t, ref name, ref isapristine);
					if(template != null)
					{
						Transform parent = unlocks.transform.GetChild(count);
						Transform tip = parent.gameObject.getTransform("Tooltip");
						tip.gameObject.AddComponent<NGUIKeepInScreenSpace>();
						tip.gameObject.setLabel("Label", t.Name);
						GameObject item = UnityUtils.createDisplayObject(parent, template, t.DisplayScale * ClientSettings.LevelupItemScale * scale);
						item.SetLayer(layer);
						
						// World position and rotation are reset before the local values are set.
						// Weapons sit 20 units lower, on top of the caller's offset.
						item.transform.position = Vector3.zero;
						item.transform.rotation = Quaternion.identity;
						item.transform.localPosition = ( t.Weapon == null ? Vector3.zero : new Vector3(0, -20, 0)) + offset;
						item.transform.localRotation = Quaternion.Euler(-20, 0, 0);
						displayObjects.Add(item);
						
						if(isapristine)
						{
							item.setMode("Pristine");
						}
						else if(t is ComponentTemplate)
						{
							ComponentTemplate ct = t as ComponentTemplate;
							if(ct.Type == "Weapon")
							{
								WeaponTemplate wt = WeaponTemplate.Templates[ct.Weapon];
								wt.setTexture(item);
							}
						}
						item.playAnimation("BuildMenu",true);
						// The slot's text label is hidden once a model fills it; the name appears
						// only in the tooltip.
						Transform l = parent.gameObject.getTransform("Label");
						l.gameObject.SetActive(false);
					}
					++count;
					if(count >= min)
						break;
				}

				if(max > 4)
				{
					unlocks.padding = new Vector2(0, unlocks.padding.y);
				}
				unlocks.Reposition();
			}
			// layout unlockable objects under the main object
		}
	}
}
