/*
 * Fills a set of static game settings from a parsed configuration tree and derives costs, caps and
 * ratings from them. Init takes the top-level config, reads the "settings" section into camera,
 * combat, economy, rating, UI and loading-hint fields, and builds the per-level starting objects
 * from the top-level "startingObjects" section. Every other method reads these shared static
 * fields, so Init has to run before any lookup or formula is used. promoOnReady can then replace
 * some conversion tables with A/B test values. The formula helpers turn seconds or resource
 * amounts into premium prices with a power curve, and compute attacker and defender rating
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace settings
{
    /// <summary>
    /// All state is static and shared. The getPossible* and getVector2 readers come from
    /// SettingsReader and turn raw config values (dictionaries, lists, numbers) into typed fields.
    /// </summary>
    public class Settings : SettingsReader
    {
        public static float CameraHeight;
        public static float CameraHeightWidescreen;
        public static float CameraMinZoom;
        public static float CameraMaxZoom;
        public static float CameraStartingZoom;
        public static float CameraStartingZoomWideScreen;
        public static float CameraZoomMinBuffer;
        public static float CameraZoomMaxBuffer;
        public static float CameraStartOffset;

        /// <summary>
        /// These initializers only hold until Init runs, or stay if the config has no "settings"
        /// section. Init reads several of these keys without an explicit fallback, so a missing key
        /// there replaces the initializer with whatever the reader returns for an absent key.
        /// </summary>
        public static float CameraLeadDistance = 3.0f;
        public static float CameraZoomSensitivity = 1.0f;
        public static float CameraZoomMouseSensitivity = 2.0f;
        public static float CombatTimerSeconds;

        public static float CombatCameraMinHeight = 25.0f;

        public static float ObjectHoldTime = 0.3f;
        public static float ObjectRotateSnap;
        public static float ObjectMatureMinDisplayPercent;
        public static float MechGroupDistance;
        public static float MechGroupMovementDistance;
        public static int MechMaxCells;
        public static int[] MechRecycleCost;

        public static int MaxNameLength = 32;
        public static string CommunityFBID;
        public static string SupportURL;
        public static string ForumsURL;
        public static string PrivacyPolicyURL;

        public static float BuildMenu_DisplayRotateSpeed;
        public static float Flyby_Seconds;
        public static float Flyby_CameraHeight;
        public static float Flyby_CameraWidthStart;
        public static float Flyby_CameraWidthEnd;
        public static float Flyby_CameraLengthStart;
        public static float Flyby_CameraLengthEnd;

        public static float SpecialAbilityDragDistance = 0.25f;
        public static float SpecialAbilityPickRadius;

        public static float InfoNoButtonPos;
        public static float InfoNoButtonSize;

        public static float InfoButtonPos;
        public static float InfoButtonSize;

        public static Vector2 WorldSize;
        public static Rect StartingLogicalGrid;

        public static float StartingLevelPoints = 50000;
        /// <summary>
        /// Sized to one slot per EResource. Init replaces the whole array, so afterwards its length
        /// follows the config list, not EResource.MAX.
        /// </summary>
        public static int[] StartingResources = new int[(int)world.EResource.MAX];
        public static float PointsMultiplierPerLevel = 1.0f;
        public static string[] StartingInventory;
        public static object StartingWalls;
        /// <summary>
        /// One array per level, indexed by the integer key of each "startingObjects" entry.
        /// </summary>
        public static List<StartingObject[]> StartingObjects = null;
        public static Vector2[] MechStartingPositions;
        public static Vector2 CombatCameraDeployPosition;
        public static float CombatCameraDeployHeight;
        public static Rect CombatDeployLogicalGrid;

        public static float CapLevelPoints;
        public static float CapPointsMultiplierPerLevel;
        public static int MaxPoints;
        /// <summary>
        /// One cap array per command ship level; entry 0 belongs to level 1 (see getResourceCaps).
        /// </summary>
        public static List<int[]> ResourceCaps;
        /// <summary>
        /// Indexed the same way as ResourceCaps: level 1 reads entry 0.
        /// </summary>
        public static int[] XpCaps;
        public static float[] BattlePointsSellConversion;
        public static float[] InfluenceSellConversion;
        public static int CommandRankLock;
        public static int TierLock;
        public static float pvpMatchDelta;
        public static float CreateChanceModifier;

        public static float ResourceSteal_Multiplier;
        public static float ResourceSteal_Percentage = .75f;
        /// <summary>
        /// The preset arrays here are replaced by Init, which assigns whatever arrays the config
        /// gives.
        /// </summary>
        public static int[] ResourceSteal_MinBase = new int[(int)world.EResource.MAX];
        public static float[] ResourceSteal_MinMultiply = new float[(int)world.EResource.MAX];
        public static float[] ResourceSteal_HullPercent;
        public static int[] ResourceSteal_HullCap = new int[(int)world.EResource.MAX];
        public static float[] ResourceSteal_HullCapLevelMult;
        public static int ResourceSteal_CapMod = 50;

        /// <summary>
        /// Per-resource parameters for convert(): first-unit cost, reference amount and cost at
        /// that amount, read by getPremiumValueForResource.
        /// </summary>
        public static float[] ResourceConversionFirstUnits;
        public static float[] ResourceConversionMax;
        public static float[] ResourceConversionWillCost;

        /// <summary>
        /// Each table needs at least three entries, read by bribeCost as [cost for one second,
        /// reference seconds, cost at the reference seconds].
        /// </summary>
        public static float[] BuildConversion;
        public static float[] RepairConversion;
        public static float[] RigUpgradeConversion;
        public static float[] ClaimTimeConversion;
        public static float[] SmugglerTimeConversion;

        /// <summary>
        /// EResource.MAX rows by 2 columns, filled only when the config has
        /// "ResourceSteal_BotBase".
        /// </summary>
        public static float[,] ResourceSteal_BotBase;

        /// <summary>
        /// Searched in array order by getState and getUIStateIndex, so the config order of the
        /// thresholds decides which state matches first.
        /// </summary>
        public static HealthState[] HealthStates = null;
        public static HealthBarState[] HealthBarStates = null;
        public static Tab[] Tabs = null;
        public static string[] Hangars = null;

        public static int RatingBracketVal;
        public static float RatingKFactorWinVal;
        public static float RatingKFactorLoseVal;
        public static float RatingKFactorDivVal;

        public static int RatingStartingAmount;
        public static int RatingMinimum;
        public static int RatingMaximum;
        public static int RateAppPveWins;
        public static int RateAppPvpWins;
        public static int RateAppCommandRank;

        public static int[] AllianceCreateCost;
        public static int AllianceUnlockCR;

        public static float SellPercent;
        public static float ComponentSellPercent;

        public static float MetaPauseDelay;
        public static float MetaPanSpeed;
        public static float MetaStartSequenceTime;
        public static int MetaMaxLogs;

        public static float TutorialPanSpeed;
        public static int RenameCost;
        public static int RemapCost;

        /// <summary>
        /// Shuffled into random order each time Init loads them.
        /// </summary>
        public static LoadingHint[] LoadingHints = null;
        public static int LoadingHintIndex = 0;

        /// <summary>
        /// Override values: the rating getters use one of these whenever it is non-zero, and
        /// otherwise fall back to the matching *Val field from config.
        /// </summary>
        public static float RATING_K_FACTOR_WIN = 0;
        public static float RATING_K_FACTOR_LOSE = 0;
        public static float RATING_K_FACTOR_DIV = 0;
        public static int RATING_BRACKET = 0;

        /// <summary>
        /// One object placed for a level, built from the Template, Position and Rotation keys.
        /// </summary>
        public class StartingObject
        {
            public string Template;
            public Vector2 Postion;
            public float Rotation;
        }

        /// <summary>
        /// A health band. HealthPercentage is the upper bound that getState compares health
        /// against, and AbilityCooldown defaults to 1 when the key is absent.
        /// </summary>
        public class HealthState
        {
            public string Name;
            public string Icon;
            public float HealthPercentage;
            public float AbilityCooldown;
        }

        /// <summary>
        /// Color is stored in Unity's 0..1 range after Init converts it from the config's 0..255
        /// values.
        /// </summary>
        public class HealthBarState
        {
            public Color Color;
            public float Value;
        }

        /// <summary>
        /// A build menu tab. Init stores Locale, and Type when it is present, as already-localized
        /// text, while Name stays raw for matching in getTab.
        /// </summary>
        public class Tab
        {
            public string Name;
            public string Locale;
            public string Type;
        }

        /// <summary>
        /// A loading tip paired with the level values read from its "Level" list.
        /// </summary>
        public class LoadingHint
        {
            public string Tip;
            public int[] Level;
        }

        /// <summary>
        /// Reads the whole configuration. Top-level keys "settings" and "startingObjects" are used;
        /// everything else is read from inside the settings dictionary. Casts assume the parser
        /// produced Dictionary&lt;string, object&gt; for objects and List&lt;object&gt; for arrays,
        /// so any other shape throws InvalidCastException.
        /// </summary>
        public static void Init(Dictionary<string, object> config)
        {
            // With no "settings" section nothing is assigned, and that includes StartingObjects,
            // which stays null.
            if (config.ContainsKey("settings"))
            {
                Dictionary<string, object> settingsConfig = (Dictionary<string, object>)config["settings"];

                // Keys without a third argument get the reader's own value for a missing key. Keys
                // with one, such as CameraHeight with 50, fall back to that number.
                CameraLeadDistance = getPossibleFloat(settingsConfig, "CameraLeadDistance");

                CameraZoomSensitivity = getPossibleFloat(settingsConfig, "CameraZoomSensitivity");
                CameraZoomMouseSensitivity = getPossibleFloat(settingsConfig, "CameraZoomMouseSensitivity");
                CameraHeight = getPossibleFloat(settingsConfig, "CameraHeight", 50);
                CameraHeightWidescreen = getPossibleFloat(settingsConfig, "CameraHeightWideScreen", 15);
                CameraMinZoom = getPossibleFloat(settingsConfig, "CameraMinZoom");
                CameraMaxZoom = getPossibleFloat(settingsConfig, "CameraMaxZoom");
                CameraStartingZoom = getPossibleFloat(settingsConfig, "CameraStartingZoom");
                CameraStartingZoomWideScreen = getPossibleFloat(settingsConfig, "CameraStartingZoomWideScreen");
                CameraZoomMinBuffer = getPossibleFloat(settingsConfig, "CameraZoomMinBuffer", 5.0f);
                CameraZoomMaxBuffer = getPossibleFloat(settingsConfig, "CameraZoomMaxBuffer", 20.0f);
                CameraStartOffset = getPossibleFloat(settingsConfig, "CameraStartOffset", -5.0f);
                ObjectHoldTime = getPossibleFloat(settingsConfig, "ObjectHoldTime");
                ObjectRotateSnap = getPossibleFloat(settingsConfig, "ObjectRotateSnap", 10.0f);
                ObjectMatureMinDisplayPercent = getPossibleFloat(settingsConfig, "ObjectMatureMinDisplayPercent", 0.05f);
                MechGroupDistance = getPossibleFloat(settingsConfig, "MechGroupDistance", 2.0f);
                MechGroupMovementDistance = getPossibleFloat(settingsConfig, "MechGroupMovementDistance", 1.5f);
                MechMaxCells = getPossibleInt(settingsConfig, "MechMaxCells", 3);
                // getPossibleResources returns one int per resource, the same reader used for
                // AllianceCreateCost and ResourceSteal_HullCap.
                MechRecycleCost = getPossibleResources(settingsConfig, "MechRecycleCost");
                CommunityFBID = getPossibleString(settingsConfig, "CommunityFBID");
                SupportURL = getPossibleString(settingsConfig, "SupportURL");
                ForumsURL = getPossibleString(settingsConfig, "ForumsURL");
                PrivacyPolicyURL = getPossibleString(settingsConfig, "PrivacyPolicyURL");

                MaxNameLength = getPossibleInt(settingsConfig, "MaxNameLength");

                CombatCameraMinHeight = getPossibleFloat(settingsConfig, "CombatCameraMinHeight");
                CombatTimerSeconds = getPossibleFloat(settingsConfig, "CombatTimerSeconds", 180.0f);
                SpecialAbilityDragDistance = getPossibleFloat(settingsConfig, "SpecialAbilityDragDistance");
                SpecialAbilityPickRadius = getPossibleFloat(settingsConfig, "SpecialAbilityPickRadius", 1.5f);

                InfoNoButtonPos = getPossibleFloat(settingsConfig, "InfoNoButtonPos", -128.0f);
                InfoNoButtonSize = getPossibleFloat(settingsConfig, "InfoNoButtonSize", 256.0f);
                InfoButtonPos = getPossibleFloat(settingsConfig, "InfoButtonPos", -80);
                InfoButtonSize = getPossibleFloat(settingsConfig, "InfoButtonSize", 160.0f);

                WorldSize = getPossibleVector2(settingsConfig, "WorldSize");
                StartingLogicalGrid = getPossibleRect(settingsConfig, "StartingLogicalGrid");

                StartingLevelPoints = getPossibleFloat(settingsConfig, "StartingLevelPoints");
                StartingResources = getPossibleIntArray(settingsConfig, "StartingResources");
                PointsMultiplierPerLevel = getPossibleFloat(settingsConfig, "PointsMultiplierPerLevel");
                StartingInventory = getPossibleStringArray(settingsConfig, "StartingInventory");
                StartingWalls = getPossibleObject(settingsConfig, "StartingWalls");
                MechStartingPositions = getPossibleVector2Array(settingsConfig, "MechStartingPositions");
                CombatCameraDeployPosition = getPossibleVector2(settingsConfig, "CombatCameraDeployPosition");
                CombatCameraDeployHeight = getPossibleFloat(settingsConfig, "CombatCameraDeployHeight");
                CombatDeployLogicalGrid = getPossibleRect(settingsConfig, "CombatDeployLogicalGrid");

                CapLevelPoints = getPossibleFloat(settingsConfig, "CapLevelPoints");
                CapPointsMultiplierPerLevel = getPossibleFloat(settingsConfig, "CapPointsMultiplierPerLevel");
                // Only the derived point total for the top level is kept; MaxLevel itself is not
                // stored.
                int maxLevel = getPossibleInt(settingsConfig, "MaxLevel");
                MaxPoints = utils.XPUtils.getPointsForLevel(maxLevel);
                CommandRankLock = getPossibleInt(settingsConfig, "CommandRankLock");
                TierLock = getPossibleInt(settingsConfig, "TierLock");
                pvpMatchDelta = getPossibleFloat(settingsConfig, "pvpMatchDelta");
                CreateChanceModifier = getPossibleFloat(settingsConfig, "CreateChanceModifier");

                ResourceSteal_Percentage = getPossibleFloat(settingsConfig, "ResourceSteal_Percentage");
                ResourceSteal_Multiplier = getPossibleFloat(settingsConfig, "ResourceSteal_Multiplier");
                ResourceSteal_MinBase = getPossibleIntArray(settingsConfig, "ResourceSteal_MinBase");
                ResourceSteal_MinMultiply = getPossibleFloatArray(settingsConfig, "ResourceSteal_MinMultiply");
                ResourceSteal_HullPercent = getPossibleFloatArray(settingsConfig, "ResourceSteal_HullPercent");
                ResourceSteal_HullCap = getPossibleResources(settingsConfig, "ResourceSteal_HullCap");
                ResourceSteal_HullCapLevelMult = getPossibleFloatArray(settingsConfig, "ResourceSteal_HullCapLevelMult");
                ResourceSteal_CapMod = getPossibleInt(settingsConfig, "ResourceSteal_CapMod", 50);

                ResourceConversionFirstUnits = getPossibleFloatArray(settingsConfig, "ResourceConversionFirstUnits");
                ResourceConversionMax = getPossibleFloatArray(settingsConfig, "ResourceConversionMax");
                ResourceConversionWillCost = getPossibleFloatArray(settingsConfig, "ResourceConversionWillCost");

                BuildConversion = getPossibleFloatArray(settingsConfig, "BuildConversion");
                RepairConversion = getPossibleFloatArray(settingsConfig, "RepairConversion");
                RigUpgradeConversion = getPossibleFloatArray(settingsConfig, "RigUpgradeConversion");
                ClaimTimeConversion = getPossibleFloatArray(settingsConfig, "ClaimTimeConversion");
                SmugglerTimeConversion = getPossibleFloatArray(settingsConfig, "SmugglerTimeConversion");

                RatingBracketVal = getPossibleInt(settingsConfig, "RatingBracket");
                RatingKFactorWinVal = getPossibleFloat(settingsConfig, "RatingKFactorWin");
                RatingKFactorLoseVal = getPossibleFloat(settingsConfig, "RatingKFactorLose");
                RatingKFactorDivVal = getPossibleFloat(settingsConfig, "RatingKFactorDiv");

                RatingStartingAmount = getPossibleInt(settingsConfig, "RatingStartingAmount");
                RatingMinimum = getPossibleInt(settingsConfig, "RatingMinimum");
                RatingMaximum = getPossibleInt(settingsConfig, "RatingMaximum");
                RateAppPveWins = getPossibleInt(settingsConfig, "RateAppPveWins");
                RateAppPvpWins = getPossibleInt(settingsConfig, "RateAppPvpWins");
                RateAppCommandRank = getPossibleInt(settingsConfig, "RateAppCommandRank");
                BuildMenu_DisplayRotateSpeed = getPossibleFloat(settingsConfig, "BuildMenu_DisplayRotateSpeed", 45.0f);

                Flyby_Seconds = getPossibleFloat(settingsConfig, "Flyby_Seconds", 4.0f);
                Flyby_CameraHeight = getPossibleFloat(settingsConfig, "Flyby_CameraHeight", 35.0f);
                Flyby_CameraWidthStart = getPossibleFloat(settingsConfig, "Flyby_CameraWidthStart", 0.3f);
                Flyby_CameraWidthEnd = getPossibleFloat(settingsConfig, "Flyby_CameraWidthEnd", 0.2f);
                Flyby_CameraLengthStart = getPossibleFloat(settingsConfig, "Flyby_CameraLengthStart", 1.0f);
                Flyby_CameraLengthEnd = getPossibleFloat(settingsConfig, "Flyby_CameraLengthEnd", 0);

                SellPercent = getPossibleFloat(settingsConfig, "SellPercent");
                ComponentSellPercent = getPossibleFloat(settingsConfig, "ComponentSellPercent");

                AllianceCreateCost = getPossibleResources(settingsConfig, "AllianceCreateCost");
                AllianceUnlockCR = getPossibleInt(settingsConfig, "AllianceUnlockCR");

                MetaPauseDelay = getPossibleFloat(settingsConfig, "MetaPauseDelay", 1.0f);
                MetaPanSpeed = getPossibleFloat(settingsConfig, "MetaPanSpeed", 10.0f);
                MetaStartSequenceTime = getPossibleFloat(settingsConfig, "MetaStartSequenceTime", 2.0f);
                MetaMaxLogs = getPossibleInt(settingsConfig, "MetaMaxLogs", 75);

                TutorialPanSpeed = getPossibleFloat(settingsConfig, "TutorialPanSpeed", 20.0f);

                RenameCost = getPossibleInt(settingsConfig, "RenameCost", 100);
                RemapCost = getPossibleInt(settingsConfig, "RemapCost", 200);

                Hangars = getPossibleStringArray(settingsConfig, "hangars");

                // Each inner list fills one row in order. The outer list may have at most
                // EResource.MAX entries and each inner list at most 2, or the array index goes out
                // of range. InvariantCulture makes string numbers parse with '.' whatever the
                // device locale.
                if (settingsConfig.ContainsKey("ResourceSteal_BotBase"))
                {
                    ResourceSteal_BotBase = new float[(int)world.EResource.MAX, 2];
                    var values = (List<object>)settingsConfig["ResourceSteal_BotBase"];
                    for (int index = 0; index < values.Count; index++)
                    {
                        var lvl = (List<object>)values[index];
                        for (int i = 0; i < lvl.Count; i++)
                        {
                            ResourceSteal_BotBase[index, i] = System.Convert.ToSingle(lvl[i], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }

                // Without this key ResourceCaps keeps its previous value, and getResourceCaps then
                // cannot index it.
                if (settingsConfig.ContainsKey("resourceCaps"))
                {
                    var levelCaps = (List<object>)settingsConfig["resourceCaps"];

                    ResourceCaps = new List<int[]>(levelCaps.Count);

                    foreach (var v in levelCaps)
                    {
                        // Each list element is one level's caps, converted on its own so levels
                        // may list different counts.
                        int[] resources = getPossibleIntArray(v);
                        ResourceCaps.Add(resources);
                    }
                }

                XpCaps = getPossibleIntArray(settingsConfig, "xpCaps");

                BattlePointsSellConversion = getPossibleFloatArray(settingsConfig, "BattlePointsSellConversion");
                InfluenceSellConversion = getPossibleFloatArray(settingsConfig, "InfluenceSellConversion");

                // A missing section is reported through Logger.Bomb before the indexer below would
                // throw KeyNotFoundException.
                if (!config.ContainsKey("startingObjects"))
                    Logger.Bomb("config missing startingObjects");
                Dictionary<string, object> startingObjectConfig = (Dictionary<string, object>)config["startingObjects"];
                StartingObjects = new List<StartingObject[]>(startingObjectConfig.Count);
                foreach (KeyValuePair<string, object> kv in startingObjectConfig)
                {
                    // Keys must be "0", "1", "2" and so on in dictionary iteration order.
                    // StartingObjects[level] then refers to the array just added; a gap or a
                    // different order indexes the wrong array or goes out of range.
                    int level = int.Parse(kv.Key);
                    List<object> objectConfigs = (List<object>)kv.Value;
                    StartingObjects.Add(new StartingObject[objectConfigs.Count]);

                    int objectIndex = 0;
                    foreach (Dictionary<string, object> objectConfig in objectConfigs)
                    {
                        StartingObject startingObject = new StartingObject();
                        startingObject.Template = getPossibleString(objectConfig, "Template");
                        startingObject.Postion = getVector2(objectConfig, "Position");
                        startingObject.Rotation = getPossibleFloat(objectConfig, "Rotation");
                        // objectIndex counts up through the level's list, so the array is filled
                        // in config order and stays exactly full.
                        StartingObjects[level][objectIndex++] = startingObject;
                    }
                }

                // Each entry is cast to a dictionary by the foreach, so a non-object entry throws.
                // The resulting order is the config order used by the health lookups.
                if (settingsConfig.ContainsKey("HealthStates"))
                {
                    var healthStateConfigs = (List<object>)settingsConfig["HealthStates"];
                    HealthStates = new HealthState[healthStateConfigs.Count];

                    int hi = 0;
                    foreach (Dictionary<string, object> healthStateConfig in healthStateConfigs)
                    {
                        HealthState healthState = new HealthState();
                        healthState.Name = getPossibleString(healthStateConfig, "Name");
                        healthState.Icon = getPossibleString(healthStateConfig, "Icon");
                        healthState.HealthPercentage = getPossibleFloat(healthStateConfig, "Health");
                        healthState.AbilityCooldown = getPossibleFloat(healthStateConfig, "AbilityCooldown", 1.0f);
                        HealthStates[hi++] = healthState;
                    }
                }

                if (settingsConfig.ContainsKey("HealthBarStates"))
                {
                    var healthBarConfigs = (List<object>)settingsConfig["HealthBarStates"];
                    HealthBarStates = new HealthBarState[healthBarConfigs.Count];

                    int hi = 0;
                    foreach (Dictionary<string, object> healthBarConfig in healthBarConfigs)
                    {
                        HealthBarState healthBarState = new HealthBarState();
                        healthBarState.Value = getPossibleFloat(healthBarConfig, "Value");
                        var c = getPossibleVector3(healthBarConfig, "Color");
                        // Converts 0..255 channels to 0..1 with full alpha, e.g. (255, 128, 0)
                        // becomes (1, 0.502, 0, 1).
                        healthBarState.Color = new Color(c.x / 255.0f, c.y / 255.0f, c.z / 255.0f, 1);
                        HealthBarStates[hi++] = healthBarState;
                    }
                }


                // The key is read exactly as written here, so the config must use the same
                // spelling.
                if (settingsConfig.ContainsKey("buidMenuTabs"))
                {
                    var tabConfigs = (List<object>)settingsConfig["buidMenuTabs"];
                    Tabs = new Tab[tabConfigs.Count];

                    int ti = 0;
                    foreach (Dictionary<string, object> tabConfig in tabConfigs)
                    {
                        Tab tab = new Tab();

                        tab.Name = getPossibleString(tabConfig, "Name");
                        tab.Locale = getPossibleString(tabConfig, "Locale");
                        // Locale is passed to the localizer even when the key was absent; Type
                        // below is only looked up when present.
                        tab.Locale = Localizer.lookup(tab.Locale);

                        tab.Type = getPossibleString(tabConfig, "Type");
                        if (tab.Type != null)
                            tab.Type = Localizer.lookup(tab.Type);
                        Tabs[ti++] = tab;
                    }
                }

                if (settingsConfig.ContainsKey("loadingHintsNew"))
                {
                    var loadConfigs = (List<object>)settingsConfig["loadingHintsNew"];
                    LoadingHints = new LoadingHint[loadConfigs.Count];

                    int hi = 0;
                    foreach (Dictionary<string, object> loadConfig in loadConfigs)
                    {
                        LoadingHint loadHint = new LoadingHint();
                        loadHint.Tip = getPossibleString(loadConfig, "Tip");
                        // Level comes from the "Level" integer list, stored without further
                        // checks.
                        loadHint.Level = getPossibleIntArray(loadConfig, "Level");

                        LoadingHints[hi++] = loadHint;
                    }
                }

                // Fisher–Yates shuffle. Position i swaps with a random index from i through the
                // last, and Random.Range with ints excludes its upper bound. Arrays of length 0 or
                // 1 are left as they are.
                if (LoadingHints != null)
                {
                    for (int i = 0; i < LoadingHints.Length - 1; i++)
                    {
                        LoadingHint temp = LoadingHints[i];
                        int r = UnityEngine.Random.Range(i, LoadingHints.Length);
                        LoadingHints[i] = LoadingHints[r];
                        LoadingHints[r] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// One pair read by loadBribeCosts: an integer Value and its float Cost.
        /// </summary>
        public class BribeCost
        {
            public int Value;
            public float Cost;
        }

        /// <summary>
        /// Replaces conversion tables with A/B test values when each test group returns a non-empty
        /// dictionary. It must run after Init, or Init would write the config values back over
        /// them. ResourceConversionMax, ClaimTimeConversion and SmugglerTimeConversion keep their
        /// Init values either way.
        /// </summary>
        public static void promoOnReady()
        {
            Dictionary<string, object> resourceProp = PromoSettings.get_ab_test_config("resource_conversion");
            if (resourceProp != null && resourceProp.Count > 0)
            {
                ResourceConversionFirstUnits = getPossibleFloatArray(resourceProp, "ResourceConversionFirstUnits");
                ResourceConversionWillCost = getPossibleFloatArray(resourceProp, "ResourceConversionWillCost");
            }

            Dictionary<string, object> timeProp = PromoSettings.get_ab_test_config("time_conversion");
            if (timeProp != null && timeProp.Count > 0)
            {
                BuildConversion = getPossibleFloatArray(timeProp, "BuildConversion");
                RepairConversion = getPossibleFloatArray(timeProp, "RepairConversion");
                RigUpgradeConversion = getPossibleFloatArray(timeProp, "RigUpgradeConversion");
            }


            // Writes straight into MetaMap's static fields instead of fields of this class.
            Dictionary<string, object> sU = PromoSettings.get_ab_test_config("smuggler_unlock");
            if (sU != null && sU.Count > 0)
            {
                MetaMap.SmugglerUnlockItems = getPossibleStringArray(sU, "Items");
                MetaMap.SmuggerUnlockCost = getPossibleResources(sU, "Cost");
                MetaMap.SmuggerUnlockPoints = getPossibleInt(sU, "BattlePointsCost");
            }
        }

        /// <summary>
        /// Returns null when the key is absent; otherwise one BribeCost per list entry, in list
        /// order.
        /// </summary>
        private static BribeCost[] loadBribeCosts(Dictionary<string, object> settingsConfig, string name)
        {
            BribeCost[] result = null;
            if (settingsConfig.ContainsKey(name))
            {
                var brbCostConfigStates = (List<object>)settingsConfig[name];
                result = new BribeCost[brbCostConfigStates.Count];

                int hi = 0;
                foreach (Dictionary<string, object> brbCostConfig in brbCostConfigStates)
                {
                    BribeCost brbCost = new BribeCost();
                    brbCost.Value = getPossibleInt(brbCostConfig, "Value");
                    brbCost.Cost = getPossibleFloat(brbCostConfig, "Cost");
                    result[hi++] = brbCost;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first state in array order whose HealthPercentage is at least health, so a
        /// health exactly on a threshold belongs to that state. HealthStates must be loaded; a null
        /// array throws in the foreach.
        /// </summary>
        private static HealthState getState(float health)
        {
            foreach (HealthState state in HealthStates)
            {
                if (health <= state.HealthPercentage)
                {
                    return state;
                }
            }
            // Health above every threshold is reported through Logger.Crash and yields null, so
            // the callers below would then throw on state.Name, Icon or AbilityCooldown.
            Logger.Crash("no health state found for " + health);
            return null;
        }

        /// <summary>
        /// Counts the states whose thresholds lie below health, caps that count at 3 and inverts
        /// it. Health under the first threshold gives 3, and health past the third threshold or
        /// beyond all states gives 0. With four or more states the result is always in 0..3.
        /// </summary>
        public static int getUIStateIndex(float health)
        {
            int i = 0;
            foreach (HealthState state in HealthStates)
            {
                if (health <= state.HealthPercentage)
                {
                    break;
                }
                i++;
            }
            // Without the cap, more than three skipped states would make 3 - i negative.
            i = Mathf.Min(i, 3);
            return 3 - i;
        }

        /// <summary>
        /// Returns localized text for the matched state's Name key.
        /// </summary>
        public static string getHealthStateName(float health)
        {
            HealthState state = getState(health);
            return Localizer.lookup(state.Name);
        }

        public static string getHealthStateIcon(float health)
        {
            HealthState state = getState(health);
            return state.Icon;
        }

        public static float getHealthStateAbilityCooldown(float health)
        {
            HealthState state = getState(health);
            return state.AbilityCooldown;
        }

        /// <summary>
        /// Unlike getTabType, an unknown tab name is reported through Logger.Crash before returning
        /// null.
        /// </summary>
        public static string getTabLocale(string tabName)
        {
            Tab t = getTab(tabName);
            if (t == null)
            {
                Logger.Crash("no tab found called " + tabName);
                return null;
            }
            return t.Locale;
        }

        /// <summary>
        /// Returns null both for an unknown tab and for a tab whose config had no Type.
        /// </summary>
        public static string getTabType(string tabName)
        {
            Tab t = getTab(tabName);
            if (t == null)
            {
                return null;
            }
            return t.Type;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. Tabs must have been loaded from the config,
        /// or the foreach throws on null.
        /// </summary>
        private static Tab getTab(string tabName)
        {
            foreach (Tab tab in Tabs)
            {
                if (tab.Name == tabName)
                {
                    return tab;
                }
            }
            return null;
        }

        /// <summary>
        /// Starts from the level-1 cap and multiplies by the per-resource factor once per level,
        /// giving cap × mult^(playerLevel-1) truncated to int. For example, a cap of 1000 with mult
        /// 1.1 at level 3 returns 1210.
        /// </summary>
        public static int getHullResourceCap(int resource, int playerLevel)
        {
            float cap = ResourceSteal_HullCap[resource];
            float mult = ResourceSteal_HullCapLevelMult[resource];
            // Only levels 1 through 99 are reached, so any playerLevel outside that range falls
            // through to int.MaxValue.
            for (int level = 1; level < 100; level++)
            {
                if (level == playerLevel)
                    return (int)cap;
                cap *= mult;
            }
            return int.MaxValue;
        }

        /// <summary>
        /// All the bribe helpers below pick a three-entry table and pass it to bribeCost; several
        /// share the same table.
        /// </summary>
        public static int buildBribeCost(int seconds)
        {
            return bribeCost(seconds, BuildConversion);
        }

        /// <summary>
        /// Reads BuildConversion, so it always matches buildBribeCost for the same seconds.
        /// </summary>
        public static int upgradeBribeCost(int seconds)
        {
            return bribeCost(seconds, BuildConversion);

        }

        /// <summary>
        /// RepairConversion also backs enemyCooldownBribeCost and powerBribeCost through this
        /// method.
        /// </summary>
        public static int mechRepairBribeCosts(int seconds)
        {
            return bribeCost(seconds, RepairConversion);
        }


        public static int mechUpgradeBribeCosts(int seconds)
        {
            return bribeCost(seconds, RigUpgradeConversion);
        }

        public static int sectorClaimBribeCost(int seconds)
        {
            return bribeCost(seconds, ClaimTimeConversion);
        }

        /// <summary>
        /// Delegates to buildBribeCost and so prices from BuildConversion.
        /// </summary>
        public static int operationCooldownBribeCost(int seconds)
        {
            return buildBribeCost(seconds);
        }

        public static int operationUpgradeBribeCost(int seconds)
        {
			return buildBribeCost(seconds);
        }

        public static int enemyCooldownBribeCost(int seconds)
        {
            return mechRepairBribeCosts(seconds);
        }

        /// <summary>
        /// SmugglerTimeConversion is set only by Init, never by promoOnReady.
        /// </summary>
        public static int smuggerCooldownBribeCost(int seconds)
        {
            return bribeCost(seconds, SmugglerTimeConversion);
        }

        public static int powerBribeCost(int seconds)
        {
            return mechRepairBribeCosts(seconds);
        }

        /// <summary>
        /// Prices a wait on the power curve B2 × H2^(-ln(B2·C2/D2)/ln C2) × H2, rounded up. At H2 =
        /// 1 it gives B2 and at H2 = C2 it gives D2. For example, costs {2, 100, 20} give an
        /// exponent of -ln(10)/ln(100) = -0.5, so 100 seconds cost 2 × 0.1 × 100 = 20.
        /// </summary>
        public static int bribeCost(int seconds, float[] costs)
        {
            int price = 0;
            // Zero or negative seconds cost 0 without touching the table, so an empty or null
            // table is only read for positive waits.
            if (seconds > 0)
            {
                float B2 = costs[0];
                float C2 = costs[1];
                float D2 = costs[2];
                float H2 = seconds;
                // MROUND already returns a whole number, so RoundToInt only converts it to int.
                price = Mathf.RoundToInt(MROUND(B2 * POW(H2, -LN(B2 / (D2 / C2)) / LN(C2)) * H2, 1));
            }
            return price;
        }

        /// <summary>
        /// Adds up the premium value of each positive amount and rounds the total. resources needs
        /// at least EResource.MAX entries; zero and negative amounts add nothing.
        /// </summary>
        public static int getPremiumAmountForResources(int[] resources)
        {
            float premiums = 0;
            for (int i = 0; i < (int)world.EResource.MAX; i++)
            {
                if (resources[i] > 0)
                {
                    premiums += getPremiumValueForResource(i, resources[i]);
                }
            }
            return (Mathf.RoundToInt(premiums));
        }

        /// <summary>
        /// Both values come from the current command ship level in meta.SessionStatus.
        /// </summary>
        public static void getResourceCaps(out int[] resourceCaps, out int battleXpCap)
        {
            resourceCaps = calculateResourceCaps();
            battleXpCap = calculateXpCap();
        }

        /// <summary>
        /// Clips only gains. A positive delta is cut so the home player's stored amount ends at the
        /// cap, e.g. existing 900, cap 1000, delta 300 returns 100. Losses and zero pass through
        /// unchanged, and an existing amount already above the cap yields a negative result.
        /// </summary>
        public static int capGainedResource(int resourceType, int delta, int[] resourceCaps)
        {
            if (delta > 0)
            {
                // With no caps given, any gain becomes 0 rather than passing through.
                if (resourceCaps == null)
                    return 0;

                var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
                int existing = player.getResource(resourceType);
                if (existing + delta > resourceCaps[resourceType])
                {
                    delta = (resourceCaps[resourceType] - existing);
                }
            }
            return delta;
        }

        /// <summary>
        /// Battle resources convert one to one. Every other resource uses that resource's entries
        /// in the three ResourceConversion tables on the same curve as bribeCost.
        /// </summary>
        public static float getPremiumValueForResource(int resource, int amount)
        {
            if (resource == (int)world.EResource.Battle)
            {
                return amount;
            }

            // Arguments reach convert in the order first-unit cost, reference amount, cost at
            // reference, matching B2, C2, D2 in bribeCost.
            float B2 = ResourceConversionFirstUnits[resource];
            float D2 = ResourceConversionWillCost[resource];
            float C2 = ResourceConversionMax[resource];
            float result = convert(B2, C2, D2, amount);
            return result;
        }

        /// <summary>
        /// Same curve as bribeCost, but the result stays a float. An amount of 0 gives 0 only while
        /// the exponent keeps 0^e finite; amounts are only passed here when positive.
        /// </summary>
        private static float convert(float B2, float C2, float D2, float H2)
        {
            return MROUND(B2 * POW(H2, -LN(B2 / (D2 / C2)) / LN(C2)) * H2, 1);
        }

        /// <summary>
        /// These four getters let a non-zero RATING_* override replace the config value for each
        /// rating parameter.
        /// </summary>
        private static float getRatingKFactorWin()
        {
            if (RATING_K_FACTOR_WIN != 0)
                return RATING_K_FACTOR_WIN;
            return RatingKFactorWinVal;
        }

        private static float getRatingKFactorLose()
        {
            if (RATING_K_FACTOR_LOSE != 0)
                return RATING_K_FACTOR_LOSE;
            return RatingKFactorLoseVal;
        }

        private static float getRatingKFactorDiv()
        {
            if (RATING_K_FACTOR_DIV != 0)
                return RATING_K_FACTOR_DIV;
            return RatingKFactorDivVal;
        }

        private static int getRatingBracket()
        {
            if (RATING_BRACKET != 0)
                return RATING_BRACKET;
            return RatingBracketVal;
        }

        /// <summary>
        /// The attacker's rating moves based on its own rating, the defender's and the result. The
        /// K-factor shrinks as the attacker's own rating grows (see KFACTOR).
        /// </summary>
        public static int calcAttackerRating(int attackerRating, int defenderRating, bool win)
        {
            if (win)
            {
                return RATING_WIN(attackerRating, defenderRating, KFACTOR(getRatingKFactorWin(), attackerRating), getRatingBracket());
            }
            else
            {
                return RATING_LOSE(attackerRating, defenderRating, KFACTOR(getRatingKFactorLose(), attackerRating), getRatingBracket());
            }
        }

        /// <summary>
        /// Mirror of calcAttackerRating: the defender is the first argument to the formulas and its
        /// own rating sets the K-factor.
        /// </summary>
        public static int calcDefenderRating(int attackerRating, int defenderRating, bool win)
        {
            if (win)
            {
                return RATING_WIN(defenderRating, attackerRating, KFACTOR(getRatingKFactorWin(), defenderRating), getRatingBracket());
            }
            else
            {
                return RATING_LOSE(defenderRating, attackerRating, KFACTOR(getRatingKFactorLose(), defenderRating), getRatingBracket());
            }
        }

        /// <summary>
        /// Elo-style gain: G3 is the rating being updated, G4 the opponent's, H3 the K-factor, A2
        /// the bracket. A lower-rated winner's gain is scaled up by the ratio of the ratings. For
        /// example, 1000 beating 1200 with K 32 and bracket 400 gives 1000 + 1.2 × 32 × 0.7597,
        /// which is 1029 after rounding.
        /// </summary>
        private static int RATING_WIN(float G3, float G4, float H3, float A2)
        {
            // The term 1 - 1/(1 + 10^((G4-G3)/A2)) is the part of the win not already expected;
            // for equal ratings it is 0.5, so 1000 vs 1000 with K 32 gives 1016.
            float x = G3 + IF((G3 < G4), MAX(G3, G4) / MIN(G3, G4), 1) * H3 * (1 - 1 / (1 + POW(10, (G4 - G3) / A2)));
            return (int)System.Math.Round(x, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Elo-style loss. A higher-rated loser's loss is scaled down by the squared ratio of the
        /// ratings. For example, 1200 losing to 1000 with K 32 and bracket 400 loses 0.694 × 32 ×
        /// 0.7597 ≈ 16.9 and ends at 1183. Equal ratings of 1000 with K 32 give 984.
        /// </summary>
        private static int RATING_LOSE(float G3, float G4, float H3, float A2)
        {
            float x = G3 + IF((G3 > G4), POW(MIN(G3, G4) / MAX(G3, G4), 2), 1) * H3 * (0 - 1 / (1 + POW(10, ((G4 - G3) / A2))));
            return (int)System.Math.Round(x, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Reduces the base K by the rating divided by the divisor, rounded, with a floor of 2. For
        /// example, K 40, rating 1000 and divisor 125 give 40 - 8 = 32.
        /// </summary>
        private static float KFACTOR(float kFactor, float A)
        {
            return Mathf.Max(kFactor - Mathf.Round(A / getRatingKFactorDiv()), 2);
        }

        /// <summary>
        /// Natural logarithm.
        /// </summary>
        private static float LN(float num)
        {
            return Mathf.Log(num);
        }

        private static float IF(bool val, float r1, float r2)
        {
            return val ? r1 : r2;
        }

        /// <summary>
        /// Rounds up to the next whole number, e.g. 12.1 becomes 13 and 12.0 stays 12.
        /// </summary>
        private static float MROUND(float num, float factor)
        {
            return Mathf.Ceil(num);
        }

        private static float MIN(float f1, float f2)
        {
            return Mathf.Min(f1, f2);
        }

        private static float MAX(float f1, float f2)
        {
            return Mathf.Max(f1, f2);
        }

        private static float POW(float f1, float f2)
        {
            return Mathf.Pow(f1, f2);
        }

        /// <summary>
        /// Reads caps for the session's current level. A negative level is reported through
        /// Logger.Bomb before the lookup.
        /// </summary>
        public static int[] calculateResourceCaps()
        {
            if (meta.SessionStatus.CommandShipLevel < 0)
                Logger.Bomb("CommandShipLevel not set");

            return getResourceCaps(meta.SessionStatus.CommandShipLevel);
        }

        /// <summary>
        /// Level 1 reads entry 0. A level past the end of ResourceCaps is reported through
        /// Logger.Bomb before the indexer would throw.
        /// </summary>
        public static int[] getResourceCaps(int commandShipLevel)
        {

            int i = commandShipLevel - 1;
            if (i >= ResourceCaps.Count)
                Logger.Bomb("not enough resource caps for level " + i);

            // Returns a copy so that callers, such as code that changes the array from
            // getResourceCaps, cannot alter the shared table.
            return (int[])ResourceCaps[i].Clone();
        }

        /// <summary>
        /// Same level-to-index rule as getResourceCaps, applied to XpCaps; the value itself is
        /// returned since an int needs no copy.
        /// </summary>
        public static int calculateXpCap()
        {
            if (meta.SessionStatus.CommandShipLevel < 0)
                Logger.Bomb("CommandShipLevel not set");

            int i = meta.SessionStatus.CommandShipLevel - 1;
            if (i >= XpCaps.Length)
                Logger.Bomb("not enough xp caps for level " + i);

            return XpCaps[i];
        }

        /// <summary>
        /// Walks Hangars in config order and returns the template of the first hangar the home
        /// player has none of. It returns null when the player owns at least one of every listed
        /// hangar. Hangars must be loaded, or the foreach throws.
        /// </summary>
        public static ObjectTemplate getCurrentHangar()
        {
            var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            foreach (string hangar in Hangars)
            {
                if (player.inventoryCount(hangar) == 0)
                {
                    return ObjectTemplate.Templates[hangar];
                }
            }

            return null;
        }
    }
}
