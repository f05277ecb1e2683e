/*
 * Holds the per-object settings read from game config and serves them to the rest of the game.
 * Init must run first: it walks the "objects", "rigTech" and "powerCells" sections, and
 * loadObjects picks a subclass by marker key for each entry. loadObject fills the fields,
 * localiseTags turns text keys into display text, and entries that name a Base are copied from
 * that base once every section is loaded. promoOnReady must run after Init, because it rewrites
 * mature times, costs and boost stats of loaded templates from A/B test config. The remaining
 * members are lookups over the shared static Templates registry, plus per-template maths for
 * costs, refunds, production rates and build cells.
 */
using System;
using System.Collections.Generic;
using utils;
using world;
using UnityEngine;
using net;

namespace settings
{
		public class ObjectTemplate : SettingsReader
		{
				public string Id;
				public string Template = string.Empty;
				public string Tab;
				public string Name;
				public string ProductId;
				public string Desc;
				public string Info;
				public string Label;
				public string Weak;
				public string Unlock;
				public string Weapon;
				public string UpgradeFX;
				public string HomeStateMachine;
				public string HomeComponents = string.Empty;
				public string AwayComponents = string.Empty;
				public string AwayStateMachine;
				public string DeathFX;
				public string DeathSFX;
				public string Remove;
				public string[] Waves;
				public string[] Variations;
				public float LUTIntensity = 1f;
				/// <summary>
				/// Shared registry keyed by template id, filled only through loadObjects. Subclass
				/// instances are stored here too, but power, component and boost templates live in
				/// their own registries, which getTemplate also searches.
				/// </summary>
				public static Dictionary<string, ObjectTemplate> Templates = new Dictionary<string, ObjectTemplate> (32);
				/// <summary>
				/// Maps a template id to the id of its base template. It exists only between the
				/// start of Init and the end of fillBases, so loadObjects can only be called inside
				/// that window.
				/// </summary>
				private static Dictionary<string, string> Bases = null;
				/// <summary>
				/// Filled from the "Resources" key. The helpers below read only its first three
				/// slots.
				/// </summary>
				private int[] Resources;
				/// <summary>
				/// Finds the first template with a nonzero MatureTime and at least one nonzero
				/// CollectionMultiplier, then returns the root of its upgrade chain. Dictionary
				/// enumeration order decides which template is found first. The root id must be in
				/// Templates, or the indexer throws. Returns null when no template matches.
				/// </summary>
				public static ObjectTemplate getTradePort ()
				{
						foreach (KeyValuePair<string,ObjectTemplate> kpair in Templates) {
								if ((kpair.Value.MatureTime != 0) && (kpair.Value.CollectionMultiplier != null)) {
										float[] multipliers = kpair.Value.CollectionMultiplier;
										foreach (float mul in multipliers) {
												if (mul != 0) {
														string id = UpgradeMatrix.getRoot (kpair.Value.Id);
														return ObjectTemplate.Templates [id];
												}
										}
								}
						} 
						return null;
				}

				/// <summary>
				/// True if any of slots 0 to 2 is nonzero.
				/// </summary>
				public bool containsAnyResource ()
				{
						for (int i = 0; i < 3; i++) {
								if (Resources [i] != 0) {
										return true;
								}
						}
						return false;
				}
		
				/// <summary>
				/// Returns the first slot from 0 to 2 with a nonzero amount, so {0,0,50} gives 2.
				/// It also returns 0 when every slot is empty, so call containsAnyResource to tell
				/// "slot 0" from "none".
				/// </summary>
				public int getResourceIndex ()
				{
						for (int i = 0; i < 3; i++) {
								if (Resources [i] != 0) {
										return i;
								}
						}
						return 0;
				}

				public int[] getResources ()
				{
						// Returns a copy, so callers cannot change the template's own amounts.
						return (int[])Resources.Clone ();
				}

				/// <summary>
				/// Linear scan over Templates only. Returns the first InfluenceTemplate whose
				/// ProductId equals the argument, or null.
				/// </summary>
				public static InfluenceTemplate getInfluenceTemplateForProductId (string productId)
				{
						foreach (ObjectTemplate template in Templates.Values) {
								InfluenceTemplate iTemplate = template as InfluenceTemplate;
								if (iTemplate != null) {
										if (iTemplate.ProductId == productId) {
												return iTemplate;
										}
								}
						}
						return null;
				}

				/// <summary>
				/// Sections are loaded in a fixed order, and an id that appears twice keeps the
				/// entry loaded last, because loadObjects assigns by key. Bases is recreated on
				/// every call, so base links from an earlier Init are dropped.
				/// </summary>
				public static void Init (Dictionary<string, object> config)
				{
						if (!config.ContainsKey ("objects")) {
								Logger.Crash ("config does not contain objects template data");
						}
			
						Bases = new Dictionary<string, string> (32);
			
						Dictionary<string, object> objects = (Dictionary<string, object>)config ["objects"];
						// Enumerating a Dictionary gives KeyValuePair values, which are passed as
						// object and unboxed in loadObjects.
						foreach (object obj in objects) {
								loadObjects (obj);
						}
			
						// The indexer throws KeyNotFoundException if "rigTech" or "powerCells" is
						// absent; only "objects" is checked first.
						objects = (Dictionary<string, object>)config ["rigTech"];
						foreach (object obj in objects) {
								loadObjects (obj);
						}
			          
						objects = (Dictionary<string, object>)config ["powerCells"];
						foreach (object obj in objects) {
								loadObjects (obj);
						}
			
						// Runs after all three sections, so a base defined in a later section can
						// still be found.
						fillBases ();
				}

				/// <summary>
				/// Looks in Templates, then power, component and boost templates. The first
				/// registry that holds the id wins. An unknown id is logged through Logger.Crash
				/// and gives null.
				/// </summary>
				public static ObjectTemplate getTemplate (string id)
				{
						if (Templates.ContainsKey (id)) {
								return Templates [id];
						} else if (PowerTemplate.PowerTemplates.ContainsKey (id)) {
								return PowerTemplate.PowerTemplates [id];
						} else if (ComponentTemplate.ComponentTemplates.ContainsKey (id)) {
								return ComponentTemplate.ComponentTemplates [id];
						} else if (BoostTemplate.BoostTemplates.ContainsKey (id)) {
								return BoostTemplate.BoostTemplates [id];
						}
						Logger.Crash ("no template found called " + id);
						return null;
				}

				/// <summary>
				/// Works out a shifted start time for a maturing collector. Elapsed time beyond the
				/// build time is added to startTime, so elapsed is capped at buildTime. Below the
				/// rank's CollectorProtected fraction, the start time is returned unchanged apart
				/// from that cap. Otherwise the protected fraction is percent times the level's
				/// storage protection, but no less than CollectorProtected, and startTime moves
				/// forward by buildTime times the rest. Example: buildTime 3600, elapsed 1800,
				/// storage 0.2, CollectorProtected 0.05: percent 0.5, fast 0.1, slow 0.4, so
				/// startTime grows by 1440. Uses the template argument, not this.
				/// </summary>
				public long GetMatureTimePenalty (ObjectTemplate template, long startTime)
				{
						long time = TimeUtils.getWorldTime ();
						float timeTarget = (time - startTime);
						
						Player player = Player.getPlayer (UserSerialization.ELocation.Home);
						BalanceSettings.InvasionProtection protection = 
			BalanceSettings.getInvasionProtection (player.CommandRank);
						float buildTime = template.MatureTime;

						float overdue = timeTarget - buildTime;
						if (overdue > 0) {
								startTime += Mathf.FloorToInt (overdue);
								timeTarget = buildTime;
						} 
						
						float percentComplete = Mathf.Clamp01 (timeTarget / buildTime);
						if (percentComplete < protection.CollectorProtected) {
								return startTime;
						}
						int level = UpgradeMatrix.getLevel (template.Id);
						float storageProtection = BalanceSettings.getStorageProtectionPercent (level);
						float fastPercent = percentComplete * storageProtection;
						fastPercent = Mathf.Max (fastPercent, protection.CollectorProtected);

						float slowPercent = percentComplete - fastPercent;
						float percentTime = buildTime * slowPercent;
						startTime += Mathf.FloorToInt (percentTime);

						return startTime;
				}

				/// <summary>
				/// Marker keys are tested in a fixed order and the first match picks the subclass.
				/// An entry with both "Hangar" and "Product" becomes a HangarObjectTemplate.
				/// Entries with no marker key become plain ObjectTemplates.
				/// </summary>
				private static void loadObjects (object objectPairObj)
				{
						KeyValuePair<string,object> objectPair = (KeyValuePair<string, object>)objectPairObj;
						Dictionary<string, object> obj = (Dictionary<string, object>)objectPair.Value;
			
						ObjectTemplate template;
						if (obj.ContainsKey ("CommandShip")) {
								template = new CommandShipObjectTemplate (obj);
						} else if (obj.ContainsKey ("Hangar")) {
								template = new HangarObjectTemplate (obj);
						} else if (obj.ContainsKey ("Product")) {
								template = new InfluenceTemplate (obj);
						} else if (obj.ContainsKey ("PowerCells")) {
								template = new PowerCellsTemplate (obj);
						} else if (obj.ContainsKey ("SupportPowers")) {
								template = new SupportPowersObjectTemplate (obj);
						} else if (obj.ContainsKey ("DeliveryPort")) {
								template = new DeliveryPortObjectTemplate (obj);
						} else if (obj.ContainsKey ("Reflector")) {
								template = new BeamReflectorObjectTemplate (obj);
						} else {
								template = new ObjectTemplate ();
						}
						
						loadObject (template, objectPair.Key, obj);
						// Must follow loadObject, because localisation reads Name, Id and the
						// subclass's descSubs, which may depend on loaded fields.
						template.localiseTags ();
			
						// Only the base id is recorded here; copying waits for fillBases, since
						// the base may not be loaded yet.
						if (obj.ContainsKey ("Base")) {
								Bases [objectPair.Key] = obj ["Base"].ToString ();
						}
			
						Templates [objectPair.Key] = template;
				}
		
				/// <summary>
				/// Shared by subclasses so they load the common fields the same way. Every field is
				/// assigned, so the initializers for LUTIntensity and the component strings are
				/// replaced by whatever getPossible* returns, even when the key is missing.
				/// </summary>
				protected static void loadObject (ObjectTemplate template, string id, Dictionary<string, object> obj)
				{
						template.Id = id;
			    
						template.Template = getPossibleString (obj, "Template");
						template.Name = getPossibleString (obj, "Name");
						template.Label = getPossibleString (obj, "Label");
						template.Weak = getPossibleString (obj, "Weak");
						template.ProductId = getPossibleString (obj, "ProductId");
						template.Desc = getPossibleString (obj, "Desc");
						template.Info = getPossibleString (obj, "Info");
						template.Tab = getPossibleString (obj, "Tab");
						template.Unlock = getPossibleString (obj, "Unlock");
						template.BaseHealth = getPossibleInt (obj, "BaseHealth");
						template.RequiredLevel = getPossibleInt (obj, "RequiredLevel");
						template.RequiredCommandShipLevel = getPossibleInt (obj, "RequiredCommandShipLevel");
						template.RequiredCommandRank = getPossibleInt (obj, "RequiredCommandRank");
						template.NeedsLOS = getPossibleBool (obj, "NeedsLOS");
						template.NoDisplaySpin = getPossibleBool (obj, "NoDisplaySpin");
						template.DevOnly = getPossibleBool (obj, "DevOnly");
						template.AdditionalCells = getPossibleVector2 (obj, "AdditionalCells");
						template.AdditionalCellRadius = getPossibleFloat (obj, "AdditionalCellRadius");
						template.AdditionalCellAllowWalls = getPossibleBool (obj, "AdditionalCellAllowWalls");
						template.RotateSpeed = getPossibleFloat (obj, "RotateSpeed");
						template.DisplayScale = getPossibleFloat (obj, "DisplayScale");
						template.RepairAmount = getPossibleFloat (obj, "RepairAmount");
						template.UIOffset = getPossibleFloat (obj, "UIOffset");
						template.HealthBarOffset = getPossibleFloat (obj, "HealthBarOffset");
						template.Size = getPossibleInt (obj, "Size");
						template.BaseCost = getPossibleResources (obj, "Cost");
						template.Amounts = getPossibleResources (obj, "Amounts");
						template.CollectionMultiplier = getPossibleFloatArray (obj, "CollectionMultiplier");
						template.RepairCost = getPossibleInt (obj, "RepairCost");
						template.ActivateRange = getPossibleInt (obj, "ActivateRange");
						template.Resources = getPossibleResources (obj, "Resources");
						template.MatureTime = getPossibleInt (obj, "MatureTime");
						template.BuildTime = getPossibleInt (obj, "BuildTime");
						template.BundleSize = getPossibleInt (obj, "BundleSize");
						template.Remove = getPossibleString (obj, "Remove");
						template.XP = getPossibleInt (obj, "XP");
						template.Score = getPossibleInt (obj, "Score");
						template.PathType = getPossibleInt (obj, "PathType");
						template.DeathFX = getPossibleString (obj, "DeathFX");
						template.DeathSFX = getPossibleString (obj, "DeathSFX");
						template.AwayComponents = getPossibleString (obj, "AwayComponents");
						template.HomeStateMachine = getPossibleString (obj, "HomeStateMachine");
						template.HomeComponents = getPossibleString (obj, "HomeComponents");
						template.AwayStateMachine = getPossibleString (obj, "AwayStateMachine");
						template.UpgradeFX = getPossibleString (obj, "UpgradeFX");
						template.Weapon = getPossibleString (obj, "Weapon");
						template.LUTIndex = getPossibleInt (obj, "LUTIndex");
						template.LUTIntensity = getPossibleFloat (obj, "LUTIntensity");
						template.ShopTemplate = getPossibleString (obj, "ShopTemplate");
						
						// Waves and CreateOnDeath are left as they were when their keys are
						// absent; Variations is always assigned.
						if (obj.ContainsKey ("Waves")) {
								template.loadWaves (obj ["Waves"]);
						}
			
						if (obj.ContainsKey ("CreateOnDeath")) {
								template.loadCreateOnDeath (obj ["CreateOnDeath"]);
						}
			
						template.Variations = getPossibleStringArray (obj, "Variations");
			
						// A Weak value without a namespace gets the "objects:" prefix, the same
						// convention localize uses for names.
						if ((template.Weak != null) && (template.Weak.Contains (":") == false)) {
								template.Weak = "objects:" + template.Weak;
						}
				}

				/// <summary>
				/// A missing Name falls back to Id, while missing Desc, Info or Label become empty
				/// strings. Only Desc gets substitutions from descSubs.
				/// </summary>
				protected void localiseTags ()
				{
						Dictionary<string, string> subs = descSubs ();
						Name = localize (Name, Id, null);
						Desc = localize (Desc, string.Empty, subs);
						Info = localize (Info, string.Empty, null);
						Label = localize (Label, string.Empty, null);
						// Substituted values can leave sign pairs in Desc. The pairs are collapsed
						// in this order: "+-" and "--" become "-", "++" becomes "+", "-+" becomes
						// "-". So "+-5" reads "-5".
						if (subs != null) {
								if (Desc.Contains ("+-")) {
										Desc = Desc.Replace ("+-", "-");
								}
								if (Desc.Contains ("--")) {
										Desc = Desc.Replace ("--", "-");
								}
								if (Desc.Contains ("++")) {
										Desc = Desc.Replace ("++", "+");
								}
								if (Desc.Contains ("-+")) {
										Desc = Desc.Replace ("-+", "-");
								}
						}
				}

				/// <summary>
				/// For each loaded template whose id is a key in config, the given ints are written
				/// into the existing BaseCost array slot by slot. Slots past the config array keep
				/// their value. The config array must not be longer than BaseCost. Only Templates
				/// is searched.
				/// </summary>
				private static void standardTemplateCost (Dictionary<string, object> config)
				{
						foreach (KeyValuePair<string,ObjectTemplate> kpair in Templates) {
								if (config.ContainsKey (kpair.Key)) {
										int[] costs = getPossibleIntArray (config, kpair.Key);

										for (int i = 0; i < costs.Length; i++) {
												Templates [kpair.Key].BaseCost [i] = costs [i];
										}
								}
						}
				}

				/// <summary>
				/// Applies A/B test overrides and must run after Init. Each group is skipped when
				/// its config is null or empty.
				/// </summary>
				public static void promoOnReady ()
				{
						Dictionary<string,object> resTimes = PromoSettings.get_ab_test_config ("resource_structure_earnings");

						if (resTimes != null) {
								if (resTimes.Count > 0) {
				
										float[] multipliers = getPossibleFloatArray (resTimes, "Multiplier");
										// Assigning a field of a stored template does not change
										// the dictionary itself, so the enumeration keeps running.
										foreach (KeyValuePair<string,ObjectTemplate> template in Templates) {
												if (template.Value.Tab == "Resource") {
							// Resource structures have MatureTime divided by the multiplier for
							// their nonzero resource slot. MatureTime 3600 with multiplier 2
							// becomes 1800, and the cast truncates the result.
							Templates[template.Key].MatureTime = (int)((float)template.Value.MatureTime/
																																 multipliers[CostUtils.nonZeroIndex(template.Value.Resources)]);
												}
										}
								}
						}

						Dictionary<string, object> commandShipCosts = PromoSettings.get_ab_test_config ("command_ship_costs");

						if (commandShipCosts != null) {
								if (commandShipCosts.Count > 0) {
										standardTemplateCost (commandShipCosts);
								}
						}

			
						Dictionary<string, object> powercellCosts = PromoSettings.get_ab_test_config ("power_cell_prices");
						if (powercellCosts != null) {
								if (powercellCosts.Count > 0) {
										standardTemplateCost (powercellCosts);
								}
						}


						// Each key goes through getTemplate, so an unknown id is logged there.
						// Only Duration and RepairBonus that are nonzero replace the current
						// values.
						Dictionary<string, object> boostTemplates = PromoSettings.get_ab_test_config ("5_minute_ARDs");
						if (boostTemplates != null) {
								if (boostTemplates.Count > 0) {
										foreach (KeyValuePair<string, object> data in boostTemplates) {
												ObjectTemplate temp = ObjectTemplate.getTemplate (data.Key);
												if (temp is BoostTemplate) {
														BoostTemplate bTemplate = temp as BoostTemplate;
														if (bTemplate != null) {
																Dictionary<string, object> stats = data.Value as Dictionary<string, object>;
																int duration = ObjectTemplate.getPossibleInt (stats, "Duration");
																if (duration != 0) {
																		bTemplate.Duration = duration;
																}
																float repair = ObjectTemplate.getPossibleFloat (stats, "RepairBonus");
																if (repair != 0) {
																		bTemplate.RepairBonus = repair;
																}
														}
												}
										}
								}
						} 


						// Unlike standardTemplateCost, this swaps in the whole new cost array for
						// BaseCost.
						Dictionary<string, object> arpBoostCosts = PromoSettings.get_ab_test_config ("ARD_cost_pricing");
						if (arpBoostCosts != null) {
								if (arpBoostCosts.Count > 0) {
										foreach (KeyValuePair<string, object> cost in arpBoostCosts) {
												ObjectTemplate temp = ObjectTemplate.getTemplate (cost.Key);
												if (temp is BoostTemplate) {
														BoostTemplate bTemplate = temp as BoostTemplate;
														if (bTemplate != null) {
																int[] newCosts = ObjectTemplate.getPossibleIntArray (cost.Value);
																if (newCosts != null) {
																		bTemplate.BaseCost = newCosts;
																}
														}
												}
								
								
										}
						
								}
						}
			
				}

				/// <summary>
				/// Matches on the root of the given name and returns the key of the first template
				/// whose Unlock equals it, or null.
				/// </summary>
				public static string getUnlock (string templateName)
				{
						templateName = UpgradeMatrix.getRoot (templateName);
			
						foreach (KeyValuePair<string, ObjectTemplate> kpair in Templates) {
								if (kpair.Value.Unlock == templateName) {
										return kpair.Key;
								}
						}
						return null;
				}

				public virtual string getModelTemplate ()
				{
						return Template;
				}

				/// <summary>
				/// Sets name and returns the model template to show. setPristine is only ever set
				/// to true, so the caller chooses its starting value. A wall is first swapped for
				/// the player's current wall template. Non-wall items are marked pristine if they
				/// sit outside the Store tab, are command ships, are cap objects or have waves. If
				/// Template is null and Unlock names a mech template, that mech's name and template
				/// are used instead.
				/// </summary>
				public static string getTemplateDisplayName (ObjectTemplate template, ref string name, ref bool setPristine)
				{
						name = template.Name;
						if (template.Template != null) {
								template = ObjectTemplate.getActualTemplate (template);
								if (template.isWall () == false) {
										if ((template.Tab != null) && (template.Tab != "Store")) {
												setPristine = true;
										} else if (template is CommandShipObjectTemplate) {
												setPristine = true;
										} else if (CapTemplate.isCapObject (template)) {
												setPristine = true;
										} else if (template.Waves != null) {
												setPristine = true;
										}
								}
				
								return template.getModelTemplate ();
						} else if ((template.Unlock != null) && (MechTemplate.Templates.ContainsKey (template.Unlock))) {
								MechTemplate mTemplate = MechTemplate.Templates [template.Unlock];
								name = mTemplate.Name;
								return mTemplate.Template;
						}
						return template.getModelTemplate ();
				}

				/// <summary>
				/// For wall templates, returns the player's chosen wall template for this id, which
				/// must be in Templates. Other templates are returned as is.
				/// </summary>
				public static ObjectTemplate getActualTemplate (ObjectTemplate template)
				{
						if (template.Tab == "Wall") {
								string templateId = Player.getPlayer (UserSerialization.ELocation.Home).getWallTemplate (template.Id);
								ObjectTemplate wallTemplate = ObjectTemplate.Templates [templateId];
								return wallTemplate;
						} else {
								return template;
						}
				}

				/// <summary>
				/// A value containing ":" is used as a full localisation key; anything else is
				/// looked up in the "objects" namespace. Null returns def without a lookup.
				/// </summary>
				private static string localize (string val, string def, Dictionary<string, string> subs)
				{
						if (val != null) {
								if (val.Contains (":")) {
										return Localizer.lookup (val, subs);
								} else {
										return Localizer.lookup ("objects", val, subs);
								}
						} else {
								return def;
						}
				}

				/// <summary>
				/// For walls, the cost is multiplied by the number of whole bundles owned, counting
				/// inventory plus walls placed on the map. Example: 25 walls, BundleSize 10 gives
				/// 2, so a cost of {100,0,0} becomes {200,0,0}. Walls need a nonzero BundleSize.
				/// </summary>
				public int[] UpgradeCost ()
				{
			
						int[] refund = Cost ();
						if (isWall ()) {
								string rootId = UpgradeMatrix.getRoot (Id);
								Player player = Player.getPlayer (UserSerialization.ELocation.Home);
								int inventory = player.inventoryCount (rootId);
								int inMap = WallManager.Instance.countWalls (rootId);
								int total = inventory + inMap;
								total /= BundleSize;
								int[] bundles = new int[refund.Length];
								for (int i = 0; i < refund.Length; i++) {
								    bundles[i] = refund[i] * total;
								}
								return bundles;
						} else {
								return refund;
						}
				}

				/// <summary>
				/// Callers always get a new array, so changing it leaves BaseCost alone.
				/// </summary>
				public int[] Cost ()
				{
			
						float multiplier = 1;
						if (multiplier != 1) {
								int valueCount = BaseCost.Length;
								int[] costs = new int[valueCount];
								for (int i = 0; i < valueCount; i++) {
										costs [i] = Mathf.RoundToInt (BaseCost [i] * multiplier);
								}
								return costs;
						} else {
								return (int[])BaseCost.Clone ();
						}
				}

				/// <summary>
				/// Each nonzero cost is scaled by the sell percent and rounded down. Cost {250,0,0}
				/// at 0.5 gives {125,0,0}. Zero slots keep the value from CostUtils.createCosts.
				/// </summary>
				public virtual int[] Refund ()
				{
						float sellPercent = getSellPercent ();
						int[] cost = Cost ();
						int[] refund = CostUtils.createCosts (0);
						int lenCost = cost.GetLength (0);
						for (int i = 0; i < lenCost; i++) {
								if (cost [i] != 0) {
										int value = Mathf.FloorToInt (cost [i] * sellPercent);
										refund [i] = value;
								}
						}
						return refund;
				}

				public virtual string getRefundQueryMessage (string resource1, string resource2)
				{
						int[] refund = Refund ();
						return getRefundQueryMessage (resource1, resource2, refund);
				}

				/// <summary>
				/// When CostUtils.numCosts reports exactly one cost, resource1 is used with "value"
				/// and "resource". Otherwise resource2 is used with numbered pairs for each nonzero
				/// slot in order. Refund {0,40,60} gives value1 and resource1 for slot 1, then
				/// value2 and resource2 for slot 2.
				/// </summary>
				public virtual string getRefundQueryMessage (string resource1, string resource2, int[] refund)
				{
						int count = CostUtils.numCosts (refund);
						if (count == 1) {
								int realIndex = CostUtils.nonZeroIndex (refund);
								Dictionary<string, string> values = new Dictionary<string, string> ();
								values.Add ("value", TextUtils.getResourceString (realIndex, CostUtils.nonZeroCost (refund)));
								values.Add ("resource", TextUtils.getResourceName (realIndex));
								return Localizer.lookup ("notices", resource1, values);
						} else {
								Dictionary<string, string> values = new Dictionary<string, string> ();
								int lastIndex = 1;
								for (int r = 0; r < refund.Length; r++) {
										int i = refund [r];
										if (i != 0) {
												values ["value" + lastIndex] = TextUtils.getResourceString (r, i);
												values ["resource" + lastIndex] = TextUtils.getResourceName (r);
												lastIndex++;
										}
								}
								return Localizer.lookup ("notices", resource2, values);
						}

				}

				/// <summary>
				/// Subclasses override this to change the refund share.
				/// </summary>
				protected virtual float getSellPercent ()
				{
						return Settings.SellPercent;
				}

				/// <summary>
				/// Each wave entry is stored as its ToString text.
				/// </summary>
				private void loadWaves (object data)
				{
						List<object> waves = (List<object>)data;
						Waves = new string[waves.Count];
						int i = 0;
						foreach (object val in waves) {
								Waves [i] = val.ToString ();
								i++;
						}
				}

				/// <summary>
				/// Each entry must be a dictionary; its Template and Percent are copied into a
				/// CreationTemplate.
				/// </summary>
				private void loadCreateOnDeath (object data)
				{
						List<object> creates = (List<object>)data;
						CreateOnDeath = new CreationTemplate[creates.Count];
						int i = 0;
						foreach (object createData in creates) {
								Dictionary<string, object> objValue = (Dictionary<string, object>)createData;
								CreationTemplate template = new CreationTemplate ();
								template.Template = getPossibleString (objValue, "Template");
								template.Percent = getPossibleFloat (objValue, "Percent");
								CreateOnDeath [i++] = template;
						}
				}
		
				/// <summary>
				/// Copies each base template onto the template that names it, then drops Bases. A
				/// missing base is reported through Logger.Bomb before the copy is attempted.
				/// </summary>
				private static void fillBases ()
				{
						foreach (KeyValuePair<string,string> pair in Bases) {
								if (Templates.ContainsKey (pair.Value) == false) {
										Logger.Bomb ("no " + pair.Value + " in base");
								}
								utils.UnityUtils.copyFromBase (Templates [pair.Value], Templates [pair.Key]);
						}
						Bases = null;
				}
		
				public int[] Amounts;
				public float[] CollectionMultiplier;
				public CreationTemplate[] CreateOnDeath;
				public Vector2 AdditionalCells;
				public float AdditionalCellRadius;
				public bool AdditionalCellAllowWalls;
				public float RotateSpeed = -1;
				public int BaseHealth;
				public bool NeedsLOS;
				public bool NoDisplaySpin;
				public float DisplayScale;
				public float RepairAmount;
				public float UIOffset;
				public float HealthBarOffset;
				public bool DevOnly;
				public int Size;
				/// <summary>
				/// Private; only loadObject, standardTemplateCost and the cost promo change it.
				/// </summary>
				private int[] BaseCost;
				public int RepairCost;
				public int ActivateRange;
				public int RequiredLevel;
				public int RequiredCommandRank;
				public int RequiredCommandShipLevel;
				public int MatureTime;
				public int BuildTime;
				public int BundleSize;
				public int XP;
				public int Score;
				public int PathType;
				public int LUTIndex;
				public string ShopTemplate;

				/// <summary>
				/// Only o1's Tab picks the rule. Misc sorts by name, then required level. Other
				/// tabs, apart from Store, sort by command rank, then level, then name.
				/// </summary>
				public class ObjectTemplateComparer : IComparer <ObjectTemplate>
				{
						#region IComparer implementation

						public ObjectTemplateComparer()
						{
						}

						/// <summary>
						/// Compares the first three slots in order and returns the first
						/// difference.
						/// </summary>
						private int compareAmounts (int[] o1, int[] o2)
						{
								for (int i = 0; i < 3; i++) {
										if (o1 [i] != o2 [i]) {
												return o1 [i] - o2 [i];
										}
								}
								return 0;
						}

						public int Compare (ObjectTemplate o1, ObjectTemplate o2)
						{
								if (o1.Tab == "Misc") {
										int v = string.Compare (o1.Name, o2.Name);
										if (v == 0) {
												return (o1.RequiredLevel - o2.RequiredLevel);
										}
										return v;
								} else if (o1.Tab == "Store") {
										bool b1 = (o1 is BoostTemplate);
										bool b2 = (o2 is BoostTemplate);

										if ((b1) && (!b2)) {
												return 1;
										} else if ((!b1) && (b2)) {
												return -1;
										} else if ((b1) && (b2)) {
												bool x1 = ((o1 as BoostTemplate).XPBonus != 0);
												bool m1 = ((o1 as BoostTemplate).MeritBonus != 0);
												bool r1 = ((o1 as BoostTemplate).RepairBonus != 0);

												bool x2 = ((o2 as BoostTemplate).XPBonus != 0);
												bool m2 = ((o2 as BoostTemplate).MeritBonus != 0);
												bool r2 = ((o2 as BoostTemplate).RepairBonus != 0);

												if (x1 != x2) {
														if (x1) {
																return -1;
														} else {
																return 1;
														}
												} else if (r1 != r2) {
														if (r1) {
																return -1;
														} else {
																return 1;
														}
												} else if (m1 != m2) {
														if (m1) {
																return -1;
														} else {
																return 1;
														}
												} else {
														return compareAmounts (o1.Cost (), o2.Cost ());
												}

										} else {

												bool hasAmounts = (o1.Amounts != null);
												bool otherHasAmounts = (o2.Amounts != null);

												if (hasAmounts && otherHasAmounts) {
														if ((o1.ProductId == null) == (o2.ProductId == null)) {
																return compareAmounts (o1.Amounts, o2.Amounts);
														}
														if (o1.ProductId != null) {
																return -1;
														} else {
																return 1;
														}

												} else {
														return 0;
												}

										}
								} else {

										if (o1.RequiredCommandRank != o2.RequiredCommandRank) {
												return o1.RequiredCommandRank - o2.RequiredCommandRank;
										}
										if (o1.RequiredLevel != o2.RequiredLevel) {
												return o1.RequiredLevel - o2.RequiredLevel;
										}
										return o1.Name.CompareTo (o2.Name);
								}
						}

						#endregion
				}

				/// <summary>
				/// One CreateOnDeath entry: a template id and the Percent read with it.
				/// </summary>
				public class CreationTemplate
				{
						public string Template;
						public float Percent;
				}

				/// <summary>
				/// Default allows every purchase; subclasses can override it.
				/// </summary>
				public virtual world.Player.EBuyResult canBuy ()
				{
						return Player.EBuyResult.Success;
				}

				/// <summary>
				/// The command rank check comes before the command ship level check, so a player
				/// short of both gets NoCommandRank.
				/// </summary>
				public virtual world.Player.EBuyResult canUpgrade (world.Player player)
				{
						if (player.CommandRank < RequiredCommandRank) {
								return world.Player.EBuyResult.NoCommandRank;
						} else if (meta.SessionStatus.CommandShipLevel < RequiredCommandShipLevel) {
								return world.Player.EBuyResult.NoCommandShipLevel;
						} else {
								return world.Player.EBuyResult.Success;
						}
				}

				/// <summary>
				/// Dev-only templates are hidden outside the development environment. Templates
				/// with a ProductId need the purchase manager to accept that product.
				/// </summary>
				public virtual bool isAvailable (Player player)
				{
						if (DevOnly) {
								if (CYTATEC.instance.getEnvironment () != CYTATEC.ENV_DEVELOPMENT) {
										return false;
								}
						}

						if (ProductId != null) {
								if (!Platform.PurchaseManager.isValidItem (ProductId)) {
										return false;
								}
						}
						return true;
				}

				protected virtual string BlackMarketType {
						get {
								return null;
						}
				}

				public virtual bool isPromo ()
				{
						return false;
				}

				public virtual void openPromo ()
				{
				}

				/// <summary>
				/// Walls are recognised only by their Tab.
				/// </summary>
				public bool isWall ()
				{
						return Tab == "Wall";
				}

				/// <summary>
				/// True only when the id is in the boost registry, whatever this object's type.
				/// </summary>
				public bool isBoost ()
				{
						return BoostTemplate.BoostTemplates.ContainsKey (Id);
				}

				public virtual bool isPower()
				{
						return false;
				}

				public bool hasAmounts ()
				{
						if (Amounts != null) {
								foreach (int a in Amounts) {
										if (a != 0) {
												return true;
										}
								}
						}
						return false;
				}

				/// <summary>
				/// A BaseHealth of zero marks the object as unable to take damage.
				/// </summary>
				public bool invulnerable ()
				{
						return BaseHealth == 0;
				}

				/// <summary>
				/// Ranges show for armed objects, objects with an activate range, and structure
				/// modifiers.
				/// </summary>
				public bool showRanges ()
				{
						return ((Weapon != null) || (ActivateRange != 0) || (StructureModifiers.isModifier (this)));
				}

				/// <summary>
				/// Returns the centre of the extra cell grid in world space. The grid runs rows 1
				/// to y-1 and columns -x to x. AdditionalCells (1,3) gives six cells with offset
				/// sum (0,9), so the midpoint is (0,1.5), turned by rot and moved to pos.
				/// </summary>
				public Vector3 buildCellPos (Vector3 pos, Quaternion rot)
				{
						if (AdditionalCells != Vector2.zero) {

								Vector2 midpoint = Vector2.zero;
								float steps = 0;
								for (int dy = 1; dy < AdditionalCells.y; dy++) {
										for (int dx = -(int)AdditionalCells.x; dx <= AdditionalCells.x; dx++) {
												midpoint.x += dx;
												midpoint.y += dy;
												steps++;
										}
								}
								midpoint /= steps;

								Matrix4x4 transformMatrix = Matrix4x4.TRS (pos, rot, Vector3.one);
								Vector3 target = transformMatrix.MultiplyPoint (new Vector3 (midpoint.x * 1, 0, midpoint.y * 1));
								return target;
						}

						return pos;
				}

				/// <summary>
				/// Grid cells use the same offsets as buildCellPos and rotate with the object.
				/// Radius cells are not rotated: they are every whole offset within
				/// AdditionalCellRadius of pos, centre included, so radius 1 adds five cells. These
				/// cells have y set to 0.
				/// </summary>
				public List<Vector3> getAdditionalBuildCells (Vector3 pos, Quaternion rot)
				{
						List<Vector3> buildCells = new List<Vector3> ();
						if (AdditionalCells != Vector2.zero) {
				
								List<Vector2> additional = new List<Vector2> ();
								for (int dy = 1; dy < AdditionalCells.y; dy++) {
										for (int dx = -(int)AdditionalCells.x; dx <= AdditionalCells.x; dx++) {
												additional.Add (new Vector2 (dx, dy));
										}
								}
				
								Matrix4x4 transformMatrix = Matrix4x4.TRS (pos, rot, Vector3.one);
								foreach (Vector2 outV in additional) {
										buildCells.Add (transformMatrix.MultiplyPoint (new Vector3 (outV.x * 1, 0, outV.y * 1)));
								}
						}

						if (AdditionalCellRadius != 0) {
								for (float z = -AdditionalCellRadius; z <= AdditionalCellRadius; z++) {
										for (float x = -AdditionalCellRadius; x <= AdditionalCellRadius; x++) {
												Vector3 target = new Vector3 (pos.x + x, 0, pos.z + z);

												if (Vector3.Distance (pos, target) <= AdditionalCellRadius) {
														buildCells.Add (target);
												}
										}
								}
						}

						return buildCells;
				}

				/// <summary>
				/// Adds only slots 0 and 1.
				/// </summary>
				public float resourcesPerHour ()
				{
						return (resourcesPerHour (0) + resourcesPerHour (1));
				}

				/// <summary>
				/// MatureTime is divided by 3600 to get hours, and the rate is rounded up. 200
				/// units over 7200 gives 100. Returns 0 when MatureTime is not positive or the slot
				/// is empty.
				/// </summary>
				public float resourcesPerHour (int resource)
				{
						float maturity = MatureTime;
						if (maturity > 0) {
								int[] resources = getResources ();
								if (resources [resource] != 0) {
										maturity /= 60;
										maturity /= 60;
										return Mathf.Ceil (resources [resource] / maturity);
								}
						}
						return 0;
				}

				public string getUpgradeFX()
				{
						// Falls back to a default prefab when no UpgradeFX is configured.
						return UpgradeFX ?? "fx:prefabs/misc/StructureUpgrade3x3FX";
				}

				/// <summary>
				/// Subclasses return description substitutions. A non-null result also turns on the
				/// sign cleanup in localiseTags.
				/// </summary>
				protected virtual Dictionary<string, string> descSubs()
				{
						return null;
				}

				/// <summary>
				/// Hook for subclasses to add menu content; the base does nothing.
				/// </summary>
				public virtual void buildMenu (GameObject obj)
				{
				}

		}
}
