/*
 * Unlocks Google Play Games achievements by checking the home player's state against fixed
 * thresholds, and turns internal achievement names into service ids. report() runs the checks.
 * Each check is guarded by hasAchievement, so an achievement already known to be complete is not
 * unlocked again. reportAchievement sends the unlock and records the mapped id in a static cache.
 * hasAchievement looks in that cache first, then in the service's achievement metadata, and caches
 * any completed match. getPlayGameServicesAchievementId sits under all three, so cache entries and
 * lookups always use the same mapped ids.
 */
using System;
using System.Collections.Generic;

using combat;
using Engine;
using metaMap;
using Prime31;
using settings;
using world;
using static world.UserSerialization;

namespace Platform
{
	/// <summary>
	/// All members are static, so callers never create an instance and all state lives in the
	/// shared cache list.
	/// </summary>
	public class Achievements
	{
        /// <summary>
        /// Internal achievement names: callers pass these, and getPlayGameServicesAchievementId
        /// turns each one into one of two service ids.
        /// </summary>
        public const string ACHIEVEMENT_COMPLETE_PLASMA_OPERATION = "complete_plasma_operation";
        public const string ACHIEVEMENT_COMPLETE_CREDITS_OPERATION = "complete_credits_operation";
        public const string ACHIEVEMENT_COMPLETE_BP_OPERATION = "complete_bp_operation";
        public const string ACHIEVEMENT_COMPLETE_INLUENCE_OPERATION = "complete_inluence_operation";
        public const string ACHIEVEMENT_ARENA_VICTORY = "arena_victory";
        public const string ACHIEVEMENT_SECOND_RIG = "second_rig";
        public const string ACHIEVEMENT_BUILD_ROBOTICS_LAB = "build_robotics_lab";
        public const string ACHIEVEMENT_BUILD_MUNITIONS_TOWER = "build_munitions_tower";
        public const string ACHIEVEMENT_BUILD_PLASMATECH_CONVERTOR = "build_plasmatech_convertor";
        public const string ACHIEVEMENT_BUILD_BALLISTICS_SILO = "build_ballistics_silo";
        public const string ACHIEVEMENT_BUILD_10_WALLS = "build_10_walls";
        public const string ACHIEVEMENT_BUILD_COMBAT_SUPPORT_CENTER = "build_combat_support_center";
        public const string ACHIEVEMENT_PURCHASE_MISSILE_RIG = "purchase_missile_rig";
        public const string ACHIEVEMENT_PURCHASE_LASER_RIG = "purchase_laser_rig";
        public const string ACHIEVEMENT_PURCHASE_DRONE_RIG = "purchase_drone_rig";
        public const string ACHIEVEMENT_PURCHASE_DASH_RIG = "purchase_dash_rig";
        public const string ACHIEVEMENT_PURCHASE_SHIELD_RIG = "purchase_shield_rig";
        public const string ACHIEVEMENT_CONTROL_ZONE = "control_zone";
        public const string ACHIEVEMENT_PURCHASE_BP_COMPONENT = "purchase_bp_component";
        public const string ACHIEVEMENT_CR_5 = "cr_5";
        public const string ACHIEVEMENT_NYSSA_SMUGGLER = "nyssa_smuggler";
        public const string ACHIEVEMENT_OWN_5_RIGS = "own_5_rigs";
        public const string ACHIEVEMENT_CR_10 = "cr_10";
        public const string ACHIEVEMENT_THIRD_RIG = "third_rig";
        public const string ACHIEVEMENT_LEVEL_10_RIG = "level_10_rig";
        public const string ACHIEVEMENT_UPGRADE_COMMAND_SHIP = "upgrade_command_ship";
        public const string ACHIEVEMENT_CR_15 = "cr_15";
        public const string ACHIEVEMENT_OWN_10_RIGS = "own_10_rigs";
        public const string ACHIEVEMENT_FULL_HEALTH = "full_health";
        public const string ACHIEVEMENT_MINUTE_COMBAT = "minute_combat";

        /// <summary>
        /// Holds mapped service ids known to be complete, not internal names. It is created on the
        /// first add, and cacheCompletedAchievement keeps it free of duplicates; nothing here ever
        /// removes an entry.
        /// </summary>
        static List<string> s_completedAchievements;

        /// <summary>
        /// Re-evaluates every condition it can see from the home player, command ship, buildings
        /// and walls, and unlocks each one that is newly met. It can be called repeatedly, since
        /// completed entries are skipped.
        /// </summary>
        static public void report()
        {
            // Only the login state gates this method; reportAchievement and hasAchievement do not
            // check it themselves.
            if (!active)
                return;

            // Returns early while a combat state instance exists, so no check runs during a fight.
            if (CombatState.instance != null)
                return;

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            if (player == null)
                return;

            // The thresholds are independent: a rank of 12 with neither done unlocks CR_5 and
            // CR_10 in the same call. Putting hasAchievement first in each && means the second
            // condition is evaluated only for achievements still open.
            if (!hasAchievement(ACHIEVEMENT_CR_5) && player.CommandRank >= 5)
                reportAchievement( ACHIEVEMENT_CR_5 );

            if (!hasAchievement(ACHIEVEMENT_CR_10) && player.CommandRank >= 10)
                reportAchievement(ACHIEVEMENT_CR_10);

            if (!hasAchievement(ACHIEVEMENT_CR_15) && player.CommandRank >= 15)
                reportAchievement(ACHIEVEMENT_CR_15);

            // Each rig purchase is detected by owning a mech built from one fixed template id.
            if (!hasAchievement(ACHIEVEMENT_PURCHASE_MISSILE_RIG) && player.MechData.hasMech(MechTemplate.getTemplate("mech01_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_MISSILE_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_DASH_RIG) && player.MechData.hasMech(MechTemplate.getTemplate("mech02_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_DASH_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_LASER_RIG) && player.MechData.hasMech(MechTemplate.getTemplate("mech03_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_LASER_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_SHIELD_RIG) && player.MechData.hasMech(MechTemplate.getTemplate("mech04_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_SHIELD_RIG);

            if (!hasAchievement(ACHIEVEMENT_PURCHASE_DRONE_RIG) && player.MechData.hasMech(MechTemplate.getTemplate("mech05_01")))
                reportAchievement(ACHIEVEMENT_PURCHASE_DRONE_RIG);

            if (!hasAchievement(ACHIEVEMENT_OWN_5_RIGS) && player.MechData.totalMechs() >= 5)
                reportAchievement(ACHIEVEMENT_OWN_5_RIGS);

            if (!hasAchievement(ACHIEVEMENT_OWN_10_RIGS) && player.MechData.totalMechs() >= 10)
                reportAchievement(ACHIEVEMENT_OWN_10_RIGS);

			if (!hasAchievement(ACHIEVEMENT_LEVEL_10_RIG) && player.MechData.getHighestLevel(null) >= 10)
                reportAchievement(ACHIEVEMENT_LEVEL_10_RIG);

            // The loadout slot count drives both rig-count achievements: with 3 slots and neither
            // done, SECOND_RIG and THIRD_RIG both unlock here.
            if (!hasAchievement(ACHIEVEMENT_SECOND_RIG) && player.numLoadoutSlots() >= 2)
                reportAchievement(ACHIEVEMENT_SECOND_RIG);

            if (!hasAchievement(ACHIEVEMENT_THIRD_RIG) && player.numLoadoutSlots() >= 3)
                reportAchievement(ACHIEVEMENT_THIRD_RIG);

            // owns() returns false when ObjectManager.instance is null, so these building checks
            // stay unmet without one instead of throwing.
            if (!hasAchievement(ACHIEVEMENT_BUILD_MUNITIONS_TOWER) && owns("buildCapA_01"))
                reportAchievement(ACHIEVEMENT_BUILD_MUNITIONS_TOWER);

            if (!hasAchievement(ACHIEVEMENT_BUILD_PLASMATECH_CONVERTOR) && owns("buildCapB_01"))
                reportAchievement(ACHIEVEMENT_BUILD_PLASMATECH_CONVERTOR);

            if (!hasAchievement(ACHIEVEMENT_BUILD_BALLISTICS_SILO) && owns("buildCapC_01"))
                reportAchievement(ACHIEVEMENT_BUILD_BALLISTICS_SILO);

            if (!hasAchievement(ACHIEVEMENT_BUILD_ROBOTICS_LAB) && owns("buildCapD_01"))
                reportAchievement(ACHIEVEMENT_BUILD_ROBOTICS_LAB);

            if (!hasAchievement(ACHIEVEMENT_BUILD_COMBAT_SUPPORT_CENTER) && owns("support01"))
                reportAchievement(ACHIEVEMENT_BUILD_COMBAT_SUPPORT_CENTER);

            if ( !hasAchievement(ACHIEVEMENT_UPGRADE_COMMAND_SHIP) && meta.SessionStatus.CommandShipLevel >= 2 )
                reportAchievement(ACHIEVEMENT_UPGRADE_COMMAND_SHIP);

            // countWalls() returns 0 without a WallManager instance, which keeps this below the
            // threshold of 10.
            if (!hasAchievement(ACHIEVEMENT_BUILD_10_WALLS) && countWalls() >= 10)
                reportAchievement(ACHIEVEMENT_BUILD_10_WALLS);

            // Unlocks on the first inventory entry that is a known component template of type
            // Weapon with RequiredXP above 0. The break stops the scan after that single unlock.
            if (!hasAchievement(ACHIEVEMENT_PURCHASE_BP_COMPONENT))
            {
                foreach (KeyValuePair<string, object> entry in player.Inventory)
                {
                    // ContainsKey is checked before getComponentTemplate, so inventory keys that
                    // are not components are skipped.
                    if ( ComponentTemplate.ComponentTemplates.ContainsKey(entry.Key) )
                    {
                        ComponentTemplate t = ComponentTemplate.getComponentTemplate(entry.Key);
                        if(t != null && t.RequiredXP > 0 && t.Type == "Weapon")
                        {
                            reportAchievement(ACHIEVEMENT_PURCHASE_BP_COMPONENT);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only while PlayGameServicesManager reports a login.
        /// </summary>
        static public bool active
        {
            get { return PlayGameServicesManager.loggedIn; }
        }

        /// <summary>
        /// Maps the internal name, asks the service to unlock it, then caches the mapped id so
        /// later hasAchievement calls answer locally. The cache entry is added right after the
        /// unlock call, without waiting on any result.
        /// </summary>
        static public void reportAchievement(string achievement_id)
        {
            string playGameServicesAchievementId = getPlayGameServicesAchievementId(achievement_id);
            Prime31.PlayGameServices.unlockAchievement(playGameServicesAchievementId, true);
            cacheCompletedAchievement(achievement_id);
        }

        /// <summary>
        /// Accepts either an internal name or an already mapped id. A mapped id reaches the default
        /// branch of getPlayGameServicesAchievementId and comes back unchanged, which is what lets
        /// hasAchievement pass one in.
        /// </summary>
        private static void cacheCompletedAchievement(string achievement_id)
        {
            string playGameServicesAchievementId = getPlayGameServicesAchievementId(achievement_id);

            if (s_completedAchievements == null)
                s_completedAchievements = new List<string>();

            if (!s_completedAchievements.Contains(playGameServicesAchievementId))
                s_completedAchievements.Add(playGameServicesAchievementId);
        }

        /// <summary>
        /// Checks the local cache first, then scans getAllAchievementMetadata for the mapped id
        /// with a state of 0, which this code counts as completed. A hit is cached so the next call
        /// skips the scan. Null or empty metadata gives false.
        /// </summary>
        static public bool hasAchievement(string achievement_id)
        {
            string playGameServicesAchievementId = getPlayGameServicesAchievementId(achievement_id);

            if (s_completedAchievements != null && s_completedAchievements.Contains(playGameServicesAchievementId))
                return true;

            List<GPGAchievementMetadata> achievements = PlayGameServices.getAllAchievementMetadata();
            if (achievements != null && achievements.Count > 0)
            {
                foreach(GPGAchievementMetadata m in achievements)
                {
                    if (m.achievementId == playGameServicesAchievementId && m.state == 0)
                    {
                        cacheCompletedAchievement(playGameServicesAchievementId);
                        return true;
                    }
                }
            }

			return false;
        }

        static public void show()
        {
            // Hands off to Prime31's showAchievements with no local state involved.
            Prime31.PlayGameServices.showAchievements();
        }

        /// <summary>
        /// Each internal name has two service ids. BundleManager.superweapon picks the A set when
        /// true and the B set otherwise: second_rig gives GPGS_ACHIEVEMENT_ID_A06 or
        /// GPGS_ACHIEVEMENT_ID_B06. Names not listed, including already mapped ids, are returned as
        /// given.
        /// </summary>
        private static string getPlayGameServicesAchievementId(string achievement_id)
        {
            switch (achievement_id)
            {
                case ACHIEVEMENT_COMPLETE_PLASMA_OPERATION:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A01" : "GPGS_ACHIEVEMENT_ID_B01";
                case ACHIEVEMENT_COMPLETE_CREDITS_OPERATION:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A02" : "GPGS_ACHIEVEMENT_ID_B02";
                case ACHIEVEMENT_COMPLETE_BP_OPERATION:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A03" : "GPGS_ACHIEVEMENT_ID_B03";
                case ACHIEVEMENT_COMPLETE_INLUENCE_OPERATION:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A04" : "GPGS_ACHIEVEMENT_ID_B04";
                case ACHIEVEMENT_ARENA_VICTORY:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A05" : "GPGS_ACHIEVEMENT_ID_B05";
                case ACHIEVEMENT_SECOND_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A06" : "GPGS_ACHIEVEMENT_ID_B06";
                case ACHIEVEMENT_BUILD_ROBOTICS_LAB:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A07" : "GPGS_ACHIEVEMENT_ID_B07";
                case ACHIEVEMENT_BUILD_MUNITIONS_TOWER:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A08" : "GPGS_ACHIEVEMENT_ID_B08";
                case ACHIEVEMENT_BUILD_PLASMATECH_CONVERTOR:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A09" : "GPGS_ACHIEVEMENT_ID_B09";
                case ACHIEVEMENT_BUILD_BALLISTICS_SILO:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A10" : "GPGS_ACHIEVEMENT_ID_B10";
                case ACHIEVEMENT_BUILD_10_WALLS:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A11" : "GPGS_ACHIEVEMENT_ID_B11";
                case ACHIEVEMENT_BUILD_COMBAT_SUPPORT_CENTER:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A12" : "GPGS_ACHIEVEMENT_ID_B12";
                case ACHIEVEMENT_PURCHASE_MISSILE_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A13" : "GPGS_ACHIEVEMENT_ID_B13";
                case ACHIEVEMENT_PURCHASE_LASER_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A14" : "GPGS_ACHIEVEMENT_ID_B14";
                case ACHIEVEMENT_PURCHASE_DRONE_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A15" : "GPGS_ACHIEVEMENT_ID_B15";
                case ACHIEVEMENT_PURCHASE_DASH_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A16" : "GPGS_ACHIEVEMENT_ID_B16";
                case ACHIEVEMENT_PURCHASE_SHIELD_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A17" : "GPGS_ACHIEVEMENT_ID_B17";
                case ACHIEVEMENT_CONTROL_ZONE:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A18" : "GPGS_ACHIEVEMENT_ID_B18";
                case ACHIEVEMENT_PURCHASE_BP_COMPONENT:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A19" : "GPGS_ACHIEVEMENT_ID_B19";
                case ACHIEVEMENT_CR_5:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A20" : "GPGS_ACHIEVEMENT_ID_B20";
                case ACHIEVEMENT_NYSSA_SMUGGLER:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A21" : "GPGS_ACHIEVEMENT_ID_B21";
                case ACHIEVEMENT_OWN_5_RIGS:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A22" : "GPGS_ACHIEVEMENT_ID_B22";
                case ACHIEVEMENT_CR_10:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A23" : "GPGS_ACHIEVEMENT_ID_B23";
                case ACHIEVEMENT_THIRD_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A24" : "GPGS_ACHIEVEMENT_ID_B24";
                case ACHIEVEMENT_LEVEL_10_RIG:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A25" : "GPGS_ACHIEVEMENT_ID_B25";
                case ACHIEVEMENT_UPGRADE_COMMAND_SHIP:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A26" : "GPGS_ACHIEVEMENT_ID_B26";
                case ACHIEVEMENT_CR_15:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A27" : "GPGS_ACHIEVEMENT_ID_B27";
                case ACHIEVEMENT_OWN_10_RIGS:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A28" : "GPGS_ACHIEVEMENT_ID_B28";
                case ACHIEVEMENT_FULL_HEALTH:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A29" : "GPGS_ACHIEVEMENT_ID_B29";
                case ACHIEVEMENT_MINUTE_COMBAT:
                    return BundleManager.superweapon ? "GPGS_ACHIEVEMENT_ID_A30" : "GPGS_ACHIEVEMENT_ID_B30";
                default:
                    return achievement_id;
            }
        }

        /// <summary>
        /// True when ObjectManager counts at least one object with this id under the fixed flag
        /// arguments; false when there is no ObjectManager instance.
        /// </summary>
        private static bool owns(string id)
        {
            if (ObjectManager.instance != null)
                return ObjectManager.instance.count(id, true, false, true, true) > 0;
            return false;
        }

        /// <summary>
        /// Counts walls through WallManager with a null argument, or gives 0 when no instance
        /// exists.
        /// </summary>
        private static int countWalls()
        {
            if (WallManager.Instance != null)
                return WallManager.Instance.countWalls(null);
            return 0;
        }

	}
}
