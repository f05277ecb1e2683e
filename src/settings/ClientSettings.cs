/*
 * Reads the client's tuning values from the "clientSettings" section of a config dictionary into
 * static fields. It also offers small helpers that depend on those values: widescreen checks,
 * progress-bar width, rarity ordering and scheduling of reminder notifications. All ClientSettings
 * state is static and shared by every caller, so Init must run before any helper that reads
 * Rarities, LongBarLanguages or ReminderNotifications. CommandRankSettings turns per-rank cost,
 * rating, factor and rating-score lists into instance lists looked up by rank.
 * CommandShipObjectTemplate reads its values from a "CommandShip" subsection of its config.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using utils;
using Platform;

namespace settings {
    /// <summary>
    /// Every member here is static, so values set by Init stay visible to all callers until the
    /// next Init; the only value cleared separately is the cached bar width, through Restart.
    /// </summary>
    public class ClientSettings : SettingsReader
    {
        /// <summary>
        /// Filled by loadLight; when the light's key is absent the fields keep their defaults: a
        /// zero vector, a zero color and zero intensity.
        /// </summary>
        public class LightSettings {
            public Vector3 Angle;
            public Color Color;
            public float Intensity;
        }

        /// <summary>
        /// One node per entry of the FTUEProgress list, kept in the same order as the list.
        /// </summary>
        public class FTUENode {
            public string Locale;
            public string Icon;
        }
        /// <summary>
        /// Replaced with a new array sized to the FTUEProgress list each time Init runs.
        /// </summary>
        public static FTUENode[] FTUENodes;

        /// <summary>
        /// Fixed in code and never read from config, unlike the offsets below.
        /// </summary>
        public static readonly Vector3 BUILDING_ICON_OFFSET = new Vector3(0f, -0.2f, 1.57f);
        public static Vector3 UnlockComponentOffset;
        public static Vector3 UnlockObjectOffset;
        public static float UnlockItemScale;
        public static Vector3 LevelupComponentOffset;
        public static Vector3 LevelupObjectOffset;
        public static float LevelupItemScale;
        public static float HangarAnimBlendTime;
        public static float AutoPanWidth;
        public static float AutoPanSpeed;
        public static float PopupButtonBlockDelay;
        public static float MechSpeedConversion;
        public static float WideScreenRatio;
        public static float WeaponModelScale;
        public static float ComponentGridSelectedScale;
        public static float ComponentGridUnselectedScale;
        public static float WidescreenComponentScale;
        public static float WidescreenBuildMenuScale;
        public static float WidescreenComponentOffset;
        public static float WidescreenHintZoomPercent;
        public static float WidescreenItemCameraZPosition;
        public static float ItemCameraZPosition;
        public static float CinematicBorderPercent;
        public static float CinematicBorderTimeout;
        public static float CinematicBorderWideScreenMultiplier;
        public static float CombatCompleteCutSceneWinSeconds;
        public static float CombatCompleteCutSceneLoseSeconds;
        public static float TutorialAbilityCooldown;
        public static float TutorialTextSkipDelay;
        public static float TutorialSpeedModifier;
        public static float ScreenShotCameraStartingZoom;
        public static float ChokeMinVelocity;
        public static float ChokeTimeoutFrames;
        public static float AbilityCooldownBail;
        public static float ObjectInfoBarMinRatio;
        public static float ObjectInfoBarMultiplier;
        public static float RigHealthBarOffset;
        public static float AutoRepairDamageTrigger;
        public static float DefaultWeaponAimingAngleDegrees;
        public static float FtueUIFlashDelay;
        /// <summary>
        /// Cached width for setBarWidth: 0 means not yet worked out, -1 means the system language
        /// needs the long bar so widths are left alone, and a positive value is the width to apply.
        /// </summary>
        private static int m_barWidth = 0;
        /// <summary>
        /// Only read by setBarWidth, as the width used when the system language is not in
        /// LongBarLanguages.
        /// </summary>
        private static int SmallBarSize;
        private static string[] LongBarLanguages;
        public static bool DisableAllianceTestDefense = false;
        
        public static LightSettings CombatLight1;
        public static LightSettings CombatLight2;
        public static LightSettings CombatLight3;

        /// <summary>
        /// Maps an RTV string to a delay that overrides a reminder's configured Delay in
        /// dispatchReminderNotifications; Init does not fill it.
        /// </summary>
        public static Dictionary<string,int> ReminderNotificationsRTVs = new Dictionary<string,int>();
        /// <summary>
        /// Rebuilt by Init; the position of a key in its enumeration is what rarityIndex returns.
        /// </summary>
        public static Dictionary<string,Rarity> Rarities;
        
        public static Color MetaZoneClaimedColor;
        public static Color MetaZoneLockedColor;
        public static Color MetaZoneActiveColor;        
        
        public static Color ResearchAvailableColor;
        public static Color ResearchUnavailableColor;
        public static Color ResearchOwnedColor;
        
        public static Color ResearchTextColor;
        
        public static float ResearchUnavailableAlpha;

        public static int GameCenterTimeoutFirstRun;
        public static int GameCenterTimeout;

        public static int GooglePlaySilentAuthTimeout;
        public static int GooglePlayForcedAuthTimeout;

        public static int NetworkLossDisplayDelay;
        
        public class ShaderReplacementNode {
            public string MaterialURL;
            public string ShaderURL;
        }

        public class Rarity {
            public Color Color;
            public string FX;
            public int LUT;
        }
        
        public static float HealthBarSegmentHealth;
        public static Vector2 LoadoutStoreLevelRange;
        
        // alliance settings
        public static int AllianceRecommendedRatingDelta;
        public static int AllianceMinRatingMax;
        public static int AllianceMinRatingOffset;
        public static int AllianceSearchRatingMax;
        public static int AllianceSearchRatingOffset;
        public static int AllianceMessageMinCommmandRank;
        public static int AllianceMessageWinStreak;
        public static int AllianceMessageLoseStreak;
        public static int AllianceLeaderboardMoreAmount;
        public static int AllianceMessageStreakMinCommmandRank;
        public static int AllianceProfileMinSize;

        public static bool ZoneWarsActive;

        // Reminder Notifications
        private static List<ReminderNotification> ReminderNotifications;

        /// <summary>
        /// One configured reminder, built from a single dictionary entry of the
        /// ReminderNotifications list.
        /// </summary>
        private class ReminderNotification {
            public string Locale;
            public string RTV;
            public int CommandRank;
            public int Delay;
            public int Key;

            public ReminderNotification(Dictionary<string, object> data)
            {
                Locale = ClientSettings.getPossibleLocale(data, "Locale");
                RTV = ClientSettings.getPossibleString(data, "RTV");
                CommandRank = ClientSettings.getPossibleInt(data, "CommandRank");
                Delay = ClientSettings.getPossibleInt(data, "Delay");
                Key = ClientSettings.getPossibleInt(data, "Key");
            }

            /// <summary>
            /// Builds the notification key only from Key, with an empty string and 0 as the other
            /// arguments, so removing and scheduling the same reminder both use the same key.
            /// </summary>
            public Dictionary<string,string> key() {
                return NotificationsManager.getKey(Key, string.Empty, 0);
            }

        }
        
        public static int POWER_CELL_RECHARGE_TIME;
        public static int DELIVERY_PORT_MATURE_TIME;

        public static bool ABILITY_BUTTON_DEBUG;
        
        public static bool POWER_CELLS = true;
        
        public static bool ALLOW_ALLIANCE_SKINS;

        public static string HintOfTheDayKey;
        
        /// <summary>
        /// If "clientSettings" is absent nothing changes and every static field keeps its earlier
        /// value. Inside the section, FTUEProgress, Rarities, ShaderReplacement and
        /// ReminderNotifications are read by direct indexing, so a missing key throws
        /// KeyNotFoundException. A value of the wrong type becomes null through "as", and the
        /// following Count call then throws.
        /// </summary>
        public static void Init(Dictionary<string,object> config)
        {
            if (config.ContainsKey("clientSettings"))
            {
                // A direct cast, so a value that is not a dictionary throws InvalidCastException.
                Dictionary<string, object> settingsConfig = (Dictionary<string, object>)config["clientSettings"];

                UnlockComponentOffset = getPossibleVector3(settingsConfig, "UnlockComponentOffset");
                UnlockObjectOffset = getPossibleVector3(settingsConfig, "UnlockObjectOffset");
                UnlockItemScale = getPossibleFloat(settingsConfig, "UnlockItemScale");

                GameCenterTimeoutFirstRun = getPossibleInt(settingsConfig, "GameCenterTimeoutFirstRun", 30);
                GameCenterTimeout = getPossibleInt(settingsConfig, "GameCenterTimeout", 5);

                GooglePlaySilentAuthTimeout = getPossibleInt(settingsConfig, "GooglePlaySilentAuthTimeout", 15);
                GooglePlayForcedAuthTimeout = getPossibleInt(settingsConfig, "GooglePlayForcedAuthTimeout", 30);

                NetworkLossDisplayDelay = getPossibleInt(settingsConfig, "NetworkLossDisplayDelay", 5);

                LevelupComponentOffset = getPossibleVector3(settingsConfig, "LevelupComponentOffset");
                LevelupObjectOffset = getPossibleVector3(settingsConfig, "LevelupObjectOffset");
                LevelupItemScale = getPossibleFloat(settingsConfig, "LevelupItemScale");
                HangarAnimBlendTime = getPossibleFloat(settingsConfig, "HangarAnimBlendTime");
                AutoPanWidth = getPossibleFloat(settingsConfig, "AutoPanWidth");
                AutoPanSpeed = getPossibleFloat(settingsConfig, "AutoPanSpeed");
                PopupButtonBlockDelay = getPossibleFloat(settingsConfig, "PopupButtonBlockDelay");
                MechSpeedConversion = getPossibleFloat(settingsConfig, "MechSpeedConversion");
                WideScreenRatio = getPossibleFloat(settingsConfig, "WideScreenRatio");
                WeaponModelScale = getPossibleFloat(settingsConfig, "WeaponModelScale");
                ComponentGridSelectedScale = getPossibleFloat(settingsConfig, "ComponentGridSelectedScale");
                ComponentGridUnselectedScale = getPossibleFloat(settingsConfig, "ComponentGridUnselectedScale");
                WidescreenComponentScale = getPossibleFloat(settingsConfig, "WidescreenComponentScale");
                WidescreenBuildMenuScale = getPossibleFloat(settingsConfig, "WidescreenBuildMenuScale");
                WidescreenComponentOffset = getPossibleFloat(settingsConfig, "WidescreenComponentOffset");
                WidescreenHintZoomPercent = getPossibleFloat(settingsConfig, "WidescreenHintZoomPercent");
                WidescreenItemCameraZPosition = getPossibleFloat(settingsConfig, "WidescreenItemCameraZPosition");
                ItemCameraZPosition = getPossibleFloat(settingsConfig, "ItemCameraZPosition");

                CinematicBorderPercent = getPossibleFloat(settingsConfig, "CinematicBorderPercent", 0.15f);
                CinematicBorderTimeout = getPossibleFloat(settingsConfig, "CinematicBorderTimeout", 0.75f);
                CinematicBorderWideScreenMultiplier = getPossibleFloat(settingsConfig, "CinematicBorderWideScreenMultiplier", 0.8f);
                CombatCompleteCutSceneWinSeconds = getPossibleFloat(settingsConfig, "CombatCompleteCutSceneWinSeconds");
                CombatCompleteCutSceneLoseSeconds = getPossibleFloat(settingsConfig, "CombatCompleteCutSceneLoseSeconds");
                TutorialAbilityCooldown = getPossibleFloat(settingsConfig, "TutorialAbilityCooldown");
                TutorialTextSkipDelay = getPossibleFloat(settingsConfig, "TutorialTextSkipDelay");
                TutorialSpeedModifier = getPossibleFloat(settingsConfig, "TutorialSpeedModifier");
                ScreenShotCameraStartingZoom = getPossibleFloat(settingsConfig, "ScreenShotCameraStartingZoom");
                ChokeMinVelocity = getPossibleFloat(settingsConfig, "ChokeMinVelocity");
                ChokeTimeoutFrames = getPossibleFloat(settingsConfig, "ChokeTimeoutFrames");
                AbilityCooldownBail = getPossibleFloat(settingsConfig, "AbilityCooldownBail");
                ObjectInfoBarMinRatio = getPossibleFloat(settingsConfig, "ObjectInfoBarMinRatio");
                ObjectInfoBarMultiplier = getPossibleFloat(settingsConfig, "ObjectInfoBarMultiplier");
                RigHealthBarOffset = getPossibleFloat(settingsConfig, "RigHealthBarOffset");
                AutoRepairDamageTrigger = getPossibleFloat(settingsConfig, "AutoRepairDamageTrigger");
                DefaultWeaponAimingAngleDegrees = getPossibleFloat(settingsConfig, "DefaultWeaponAimingAngleDegrees");
                FtueUIFlashDelay = getPossibleFloat(settingsConfig, "FtueUIFlashDelay");
                SmallBarSize = getPossibleInt(settingsConfig, "SmallBarSize");
                LongBarLanguages = getPossibleStringArray(settingsConfig, "LongBarLanguages");

                MetaZoneClaimedColor = getPossibleColor(settingsConfig, "MetaZoneClaimedColor");
                MetaZoneLockedColor = getPossibleColor(settingsConfig, "MetaZoneLockedColor");
                MetaZoneActiveColor = getPossibleColor(settingsConfig, "MetaZoneActiveColor");
                
                ResearchAvailableColor = getPossibleColor(settingsConfig, "ResearchAvailableColor");
                ResearchUnavailableColor = getPossibleColor(settingsConfig, "ResearchUnavailableColor");
                ResearchOwnedColor = getPossibleColor(settingsConfig, "ResearchOwnedColor");
                
                ResearchTextColor = getPossibleColor(settingsConfig, "ResearchTextColor");

                ResearchUnavailableAlpha = getPossibleFloat(settingsConfig, "ResearchUnavailableAlpha");
                
  
                HealthBarSegmentHealth = getPossibleFloat(settingsConfig, "HealthBarSegmentHealth");
                LoadoutStoreLevelRange = getPossibleVector2(settingsConfig, "LoadoutStoreLevelRange");
                

                AllianceRecommendedRatingDelta = getPossibleInt(settingsConfig, "AllianceRecommendedRatingDelta");
                AllianceMinRatingMax = getPossibleInt(settingsConfig, "AllianceMinRatingMax");
                AllianceMinRatingOffset = getPossibleInt(settingsConfig, "AllianceMinRatingOffset");
                AllianceSearchRatingMax = getPossibleInt(settingsConfig, "AllianceSearchRatingMax");                
                AllianceSearchRatingOffset = getPossibleInt(settingsConfig, "AllianceSearchRatingOffset");
                AllianceMessageMinCommmandRank = getPossibleInt(settingsConfig, "AllianceMessageMinCommmandRank");
                AllianceMessageWinStreak = getPossibleInt(settingsConfig, "AllianceMessageWinStreak");
                AllianceMessageLoseStreak = getPossibleInt(settingsConfig, "AllianceMessageLoseStreak");
                AllianceLeaderboardMoreAmount = getPossibleInt(settingsConfig, "AllianceLeaderboardMoreAmount");
                AllianceMessageStreakMinCommmandRank = getPossibleInt(settingsConfig, "AllianceMessageStreakMinCommmandRank");
                AllianceProfileMinSize = getPossibleInt(settingsConfig, "AllianceProfileMinSize");


                // loadLight tolerates a missing light key, so these three never end up null.
                CombatLight1 = loadLight(settingsConfig, "CombatLight1");
                CombatLight2 = loadLight(settingsConfig, "CombatLight2");
                CombatLight3 = loadLight(settingsConfig, "CombatLight3");

                List<object> ftueProgress = settingsConfig["FTUEProgress"] as List<object>;
                FTUENodes = new FTUENode[ftueProgress.Count];
                // Counts entries so each node lands at the same position it had in the config
                // list.
                int index = 0;
                foreach (object obj in ftueProgress) {
                    Dictionary<string, object> ftueData = obj as Dictionary<string, object>;
                    FTUENodes[index] = new FTUENode();
                    FTUENodes[index].Locale = getPossibleLocale(ftueData, "Locale");
                    FTUENodes[index].Icon = getPossibleString(ftueData, "Icon");
                    index = index + 1;
                }

                // A new dictionary replaces the old one, so rarities removed from config do not
                // survive a second Init.
                Dictionary<string, object> rarities = settingsConfig["Rarities"] as Dictionary<string, object>;
                Rarities = new Dictionary<string, Rarity>(rarities.Count);
                foreach (KeyValuePair<string, object> rarityPair in rarities)
                {
                    Dictionary<string, object> data = rarityPair.Value as Dictionary<string, object>;

                    Rarity rarity = new Rarity();
                    rarity.Color = getPossibleColor(data, "color");
                    rarity.FX = getPossibleString(data, "fx");
                    rarity.LUT = getPossibleInt(data, "LUT");

                    Rarities[rarityPair.Key] = rarity;
                }

                // Nothing is stored here; each pair is handed straight to MaterialCache, once per
                // Init call.
                List<object> shaderReplacement = settingsConfig["ShaderReplacement"] as List<object>;
                foreach (object obj in shaderReplacement) {
                    Dictionary<string, object> shaderData = obj as Dictionary<string, object>;
                    string materialUrl = getPossibleString(shaderData, "MaterialURL");
                    string shaderUrl = getPossibleString(shaderData, "ShaderURL");

                    MaterialCache.RegisterShaderReplacement(materialUrl, shaderUrl);
                }

                // Must run before removeAllReminderNotifications or dispatchReminderNotifications,
                // which iterate this list.
                List<object> reminderNotifications = settingsConfig["ReminderNotifications"] as List<object>;
                ReminderNotifications = new List<ReminderNotification>(reminderNotifications.Count);
                foreach (object obj in reminderNotifications) {
                    ReminderNotifications.Add(new ReminderNotification(obj as Dictionary<string, object>));
                }
            }
        }

        /// <summary>
        /// Compares width divided by height to WideScreenRatio using a strict greater-than. For
        /// example, 2436x1125 gives about 2.17, which counts as wide against a ratio of 1.8, while
        /// an aspect exactly equal to the ratio does not. If Init never set WideScreenRatio it is
        /// 0, and any positive aspect counts as wide.
        /// </summary>
        public static bool isWideScreen()
        {
            // The float casts avoid integer division. A height of 0 gives infinity rather than an
            // exception.
            float aspect = (float)Screen.width / (float)Screen.height;
            return aspect > WideScreenRatio;
        }

        /// <summary>
        /// Returns a multiplier: WidescreenComponentScale on wide screens and 1, which leaves the
        /// size unchanged, otherwise.
        /// </summary>
        public static float componentScale()
        {
            if (isWideScreen()) {
                return WidescreenComponentScale;
            } else {
                return 1f;
            }
        }

        /// <summary>
        /// Always returns a new instance. When the name is absent its fields stay at their
        /// defaults, so callers never need a null check.
        /// </summary>
        public static LightSettings loadLight(Dictionary<string, object> settingsConfig, string name)
        {
            LightSettings lightSettings = new LightSettings();
            if (settingsConfig.ContainsKey(name)) {
                Dictionary<string,object> lightConfig = (Dictionary<string,object>)settingsConfig[name];
                lightSettings.Angle = getPossibleVector3(lightConfig, "Angle");
                lightSettings.Color = getPossibleColor(lightConfig, "Color");
                lightSettings.Intensity = getPossibleFloat(lightConfig, "Intensity");
            }
            return lightSettings;
        }

        /// <summary>
        /// Walks Rarities in enumeration order and returns the position of the matching key. For
        /// example, with keys common, rare, epic, the value "rare" gives 1. A name that is not
        /// found gives Rarities.Count, so "legendary" gives 3 here. The result depends on the
        /// dictionary's enumeration order, and calling this before Init throws because Rarities is
        /// null.
        /// </summary>
        public static int rarityIndex(string rarity)
        {
            int index = 0;
            foreach (KeyValuePair<string, Rarity> pair in Rarities) {
                if (pair.Key == rarity) {
                    break;
                }
                index++;
            }
            return index;
        }

        /// <summary>
        /// Clears the cached width so the next setBarWidth works it out again from the current
        /// system language.
        /// </summary>
        public static void Restart()
        {
            m_barWidth = 0;
        }

        /// <summary>
        /// The first call decides the width from Localizer.systemLanguage and caches it, and later
        /// calls reuse the cache. For example, with SmallBarSize 180 and a language not in
        /// LongBarLanguages, every bar is set to 180 wide. A long-bar language caches -1 and leaves
        /// widths untouched. If SmallBarSize is 0 the cache stays 0, so the check repeats on every
        /// call and no width is ever set.
        /// </summary>
        public static void setBarWidth(GameObject bar)
        {
            if (m_barWidth == 0) {
                string lan = Localizer.systemLanguage;
                if (Array.IndexOf(LongBarLanguages, lan) >= 0) {
                    m_barWidth = -1;
                } else {
                    m_barWidth = SmallBarSize;
                }
            }

            if (m_barWidth > 0) {
                // The bar object needs a UIWidget component for its width to be set.
                UIWidget widget = bar.GetComponent<UIWidget>();
                widget.width = m_barWidth;
            }
        }

        /// <summary>
        /// Removes the pending local notification of every configured reminder by its key, whatever
        /// its command rank; Init must have run first.
        /// </summary>
        public static void removeAllReminderNotifications() {
            foreach (ReminderNotification rimNote in ReminderNotifications) {
                NotificationsManager.RemoveLocalNotification(rimNote.key());
            }
        }

        /// <summary>
        /// Only reminders whose CommandRank exactly equals the new rank are rescheduled. An
        /// existing notification with the same key is removed first, so one reminder never has two
        /// pending copies. The delay comes from ReminderNotificationsRTVs when that map holds the
        /// reminder's RTV; for example, Delay 3600 with an RTV entry of 7200 schedules at 7200.
        /// </summary>
        public static void dispatchReminderNotifications(int newCommandRank) {
            foreach (ReminderNotification rimNote in ReminderNotifications) {
                if (rimNote.CommandRank == newCommandRank) {
                    NotificationsManager.RemoveLocalNotification(rimNote.key());
                    int delay = rimNote.Delay;
                    if (ReminderNotificationsRTVs.ContainsKey(rimNote.RTV)) {
                        delay = ReminderNotificationsRTVs[rimNote.RTV];
                    }
                    NotificationsManager.ScheduleLocalNotification(rimNote.Locale, delay, rimNote.key(), false);
                }
            }
        }
    }

    /// <summary>
    /// Built from a config dictionary. Costs and Ratings are parallel per-rank lists, where rank 1
    /// is at index 0.
    /// </summary>
    public class CommandRankSettings : SettingsReader
    {
        /// <summary>
        /// NOT_SET equals int.MaxValue, the value the constructor passes for NumDelta and
        /// UpgradeDelta. ClientFailAmount and ClientPercent are not read from config here and start
        /// at 0.
        /// </summary>
        public class RatingScore {
            public const int NOT_SET = int.MaxValue;
            public int NumDelta;
            public int UpgradeDelta;
            public string Locale;
            public bool Fail;
            public float ClientFailAmount = 0;
            public float ClientPercent = 0;
        }
        public List<RatingScore> RatingScores;

        public class Factor {
            public string[] Templates;
            public string Locale;
        }

        public List<Factor> Factors;
        /// <summary>
        /// One int array per rank, expected to line up with m_costs entry for entry.
        /// </summary>
        public List<int[]> Ratings;

        /// <summary>
        /// One resource array per rank, read only through getCost using rank minus one.
        /// </summary>
        private List<int[]> m_costs;

        /// <summary>
        /// Costs, Ratings, Factors and RatingScore are read by direct indexing and casting, so each
        /// must be present with the right type or construction throws.
        /// </summary>
        public CommandRankSettings(Dictionary<string, object> config)
        {
            List<object> costs = (List<object>)config["Costs"];
            m_costs = new List<int[]>(costs.Count);
            foreach (object t in costs) {
                m_costs.Add(getPossibleResources(t));
            }

            List<object> ratings = (List<object>)config["Ratings"];
            Ratings = new List<int[]>(ratings.Count);
            foreach (object t in ratings) {
                Ratings.Add(getPossibleIntArray(t));
            }

            // Reports a mismatch between the two per-rank lists and includes both counts in the
            // message.
            if (m_costs.Count != Ratings.Count) {
                Logger.Bomb("tree CommandRank Costs (" + m_costs.Count + ") and Ratings (" + Ratings.Count + ") have different counts");
            }

            List<object> factors = (List<object>)config["Factors"];
            Factors = new List<Factor>(factors.Count);
            foreach (object k in factors) {
                Dictionary<string, object> factorConfig = (Dictionary<string, object>)k;
                Factor factor = new Factor();
                // The string is split on SettingsReader.CommaDelimiter; for example "a,b" gives
                // the array ["a", "b"].
                string templatesString = getPossibleString(factorConfig, "Templates");
                factor.Templates = templatesString.Split(SettingsReader.CommaDelimiter);
                factor.Locale = getPossibleString(factorConfig, "Locale");
                Factors.Add(factor);
            }

            List<object> ratingScores = (List<object>)config["RatingScore"];
            RatingScores = new List<RatingScore>(ratingScores.Count);
            foreach (object n in ratingScores) {
                Dictionary<string, object> ratingScoreConfig = (Dictionary<string, object>)n;
                RatingScore ratingScore = new RatingScore();
                ratingScore.NumDelta = getPossibleInt(ratingScoreConfig, "NumDelta", int.MaxValue);
                ratingScore.UpgradeDelta = getPossibleInt(ratingScoreConfig, "UpgradeDelta", int.MaxValue);
                ratingScore.Fail = getPossibleBool(ratingScoreConfig, "Fail");
                ratingScore.Locale = getPossibleString(ratingScoreConfig, "Locale");
                RatingScores.Add(ratingScore);
            }
        }

        /// <summary>
        /// Ranks are 1-based, so rank 1 reads m_costs[0]. A rank past the end goes to Logger.Crash
        /// and returns a fallback. Rank 0 or below gives a negative index that passes the check and
        /// then throws ArgumentOutOfRangeException, so callers must pass at least 1.
        /// </summary>
        public int[] getCost(int rank)
        {
            int index = rank - 1;
            if (index < m_costs.Count) {
                return m_costs[index];
            }
            
            Logger.Crash("rank '" + rank + "' too high for rank cost");
            // A two-slot fallback holding the largest int in each slot.
            return new int[] { int.MaxValue, int.MaxValue };
        }
    }

    /// <summary>
    /// Its values come only from the "CommandShip" subsection; the base ObjectTemplate runs its
    /// parameterless constructor first.
    /// </summary>
    public class CommandShipObjectTemplate : ObjectTemplate
    {
        public string ShipTemplate;
        public string[] Hide;
        public float Shield;
        public float StorageProtection;

        public CommandShipObjectTemplate(Dictionary<string, object> config)
        {
            // A missing "CommandShip" key throws KeyNotFoundException, and a value that is not a
            // dictionary throws InvalidCastException.
            Dictionary<string, object> commandShipConfig = (Dictionary<string, object>)config["CommandShip"];
            ShipTemplate = getPossibleString(commandShipConfig, "ShipTemplate");
            Hide = getPossibleStringArray(commandShipConfig, "Hide");
            Shield = getPossibleFloat(commandShipConfig, "Shield");
            StorageProtection = getPossibleFloat(commandShipConfig, "StorageProtection");
        }
    }

}
