/*
 * Holds the tutorial settings from the config's "tutorial" block and the static helpers that run
 * tutorial combats against the scripted initial targets. The order of the InitialTargets list
 * gives each target an index. That index is the bit position in the player's InitialTargets mask,
 * the 1-based number in stats event names and the key for the battle-complete sequence.
 * setupCombat fills CombatState for a target and loadTarget loads the tutorial combat scene. win
 * clears the target's bit and queues follow-up tutorial steps once no bits remain.
 */
using System;
using System.Runtime;
using System.Collections.Generic;
using UnityEngine;

namespace settings
{
    public class Tutorial : SettingsReader
    {
        /// <summary>
        /// Tutorial steps that the code names, by their step id (the number in the name).
        /// </summary>
        public static class eStep
        {
            public const int MidCampaignQuestIntro_08 = 8;
        }

        public static int[] BotLevelDeltas;
        public static Modifiers DamageModifiers;

        public class InitialTarget
        {
            public string[] Loadout;
            public Vector3 CameraLookat;
            public Vector3 DeployPosition;
            public string Mech;
            public int DefensesDestroyedHealth;
            public int Target;
            public int CommandRank;
            public bool HideCombatTimer;
            public bool HideUI;
            public bool DisableWeapon;
            public bool DisableFlyby;
        }

        public static List<InitialTarget> InitialTargets = null;
        /// <summary>
        /// Restart destroys this object and clears the reference.
        /// </summary>
        public static GameObject CurrentTutorialExecuter = null;
        
        
        public static float AbilitySwipeAnimDelay;
        
        public static int ClaimReminderTimeout;
        public static int ClaimReminderPlayerLevel;
        public static int ClaimReminderMaxSectors;
        
        public static int AbsenceRestartTimeout;
        
        public static int RepairTimeOverrideStage;
        public static float RepairTimeOverrideSeconds;
        
        public static Vector3 FirstMoveCameraPosition;
        public static Vector3 FirstMoveDestination;
        public static Vector3 UseAbilityCameraPosition;

        public static int Mutable_CurrentLevel;
        
        public static void Init( Dictionary<string, object> config )
        {
            if ( !config.ContainsKey( "tutorial" ) )
            {
                Logger.Crash("config does not contain tutorial data");
            }

            var tutorial = (Dictionary<string, object>)config[ "tutorial" ];
            AbilitySwipeAnimDelay = getPossibleFloat(tutorial, "AbilitySwipeAnimDelay");

            ClaimReminderTimeout = getPossibleInt(tutorial, "ClaimReminderTimeout");
            ClaimReminderPlayerLevel = getPossibleInt(tutorial, "ClaimReminderPlayerLevel");
            ClaimReminderMaxSectors = getPossibleInt(tutorial, "ClaimReminderMaxSectors");

            AbsenceRestartTimeout = getPossibleInt(tutorial, "AbsenceRestartTimeout");

            FirstMoveCameraPosition = getPossibleVector3(tutorial, "FirstMoveCameraPosition");
            FirstMoveDestination = getPossibleVector3(tutorial, "FirstMoveDestination");
            UseAbilityCameraPosition = getPossibleVector3(tutorial, "UseAbilityCameraPosition");

            BotLevelDeltas = getPossibleIntArray(tutorial, "BotLevelDeltas");
            DamageModifiers = Modifiers.parse(tutorial, "DamageModifiers");
            
            RepairTimeOverrideStage = getPossibleInt(tutorial, "RepairTimeOverrideStage");
            RepairTimeOverrideSeconds = getPossibleFloat(tutorial, "RepairTimeOverrideSeconds");

            // "InitialTargets" is required. Replacing the list means targets held from an earlier
            // load are no longer found by IndexOf.
            var targets = (List<object>)tutorial["InitialTargets"];
            InitialTargets = new List<InitialTarget>(targets.Count);
            foreach (var o in targets)
            {
                var d = (Dictionary<string, object>)o;

                var t = new InitialTarget();
                t.Target = getPossibleInt(d, "Target");
                // The config key "TargetCommandRank" fills CommandRank.
                t.CommandRank = getPossibleInt(d, "TargetCommandRank");
                t.Mech = getPossibleString(d, "Mech");
                t.DefensesDestroyedHealth = getPossibleInt(d, "DefensesDestroyedHealth");
                t.Loadout = getPossibleStringArray(d, "Loadout");
                t.CameraLookat = getPossibleVector3(d, "CameraLookat");
                t.DeployPosition = getPossibleVector3(d, "DeployPosition");
                t.HideUI = getPossibleBool(d, "HideUI");
                t.HideCombatTimer = getPossibleBool(d, "HideCombatTimer");

                t.DisableWeapon = getPossibleBool(d, "DisableWeapon");
                t.DisableFlyby = getPossibleBool(d, "DisableFlyby");

                InitialTargets.Add(t);
            }
        }

        public static bool UseDamageModifier = false;

        public static void combatInit()
        {
            // The flag is cleared first so it doesn't carry over from a previous combat. The
            // multiplier then applies only to a player who owns exactly one mech.
            UseDamageModifier = false;

            var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            if (player.MechData.totalMechs() == 1)
                UseDamageModifier = true;
        }

		public static int targetIndex( InitialTarget initialTarget )
		{
			return InitialTargets.IndexOf(initialTarget);
		}
		
		public static bool shouldShowOutOfTimeSequence()
		{
			if (combat.CombatState.Mode == combat.CombatState.EMode.Tutorial)
			{
				var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
				if (!player.TutorialData.isDone(TutorialData.ComplexIntroMeta) &&
					!player.TutorialData.isDone(TutorialData.TimerMetaIntro))
				{
					return true;
				}
			}
			return false;
		}
		
        /// <summary>
        /// Returns the position of the lowest set bit. For example, 12 (binary 1100) gives 2, and 0
        /// gives -1.
        /// </summary>
        public static int currentIndex( int bits )
        {
            for (var i = 0; i < 32; ++i)
            {
                if ( (bits & (1 << i)) != 0 )
                    return i;
            }

            return -1;
        }
		
	    /// <summary>
	    /// Returns the target at the lowest set bit that falls within the list, so bits at or above
	    /// Count are ignored. For example, 6 (binary 110) gives InitialTargets[1].
	    /// </summary>
	    public static InitialTarget getTarget(int bits)
	    {
		    int bit = 0;
		    foreach (InitialTarget it in Tutorial.InitialTargets)
		    {
			    if ((bits & (1 << bit)) != 0)
				    return it;
			    bit++;
		    }
		    return null;
	    }

        public static void setupCombat(Tutorial.InitialTarget target)
        {
            // Only the first available mech is sent into the combat, so that list must not be
            // empty.
            var availableMechs = world.Player.getPlayer( world.UserSerialization.ELocation.Home ).getAvailableMechs( true, true );

            combat.CombatState.TargetUserId = target.Target;
            combat.CombatState.TargetCommandRank = target.CommandRank;
            combat.CombatState.Mechs = new List<world.Mech>( 1 );
            combat.CombatState.Mechs.Add( availableMechs[ 0 ] );
            combat.CombatState.ReinforcementState = new List<bool>( 1 );
            combat.CombatState.ReinforcementState.Add( false );
            combat.CombatState.TutorialTarget = target;
            combat.CombatState.Bot = true;
        }

        public static void loadTarget(Tutorial.InitialTarget target)
        {
            world.LoadSceneInstance.LoadScene(world.LoadSceneInstance.ESceneType.TutorialCombat, target);
        }

        public static void built(GameObject obj)        
        {
        }

        public static void win( int targetId, bool isBot, InitialTarget target)
        {
            var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

            if (target != null)
            {
                // InitialTarget has no equality override, so IndexOf matches this exact instance
                // from the current list.
                int i = Tutorial.InitialTargets.IndexOf(target);
                if ( i < 0)
                {
                    Logger.Crash("unable to find target index");
                }
                else
                {
                    // Sequences are numbered from 1, so target index 0 asks for sequence 1.
                    var seq = TutorialSequences.getTutorialBattleCompleteSequence(i+1);
                    if (seq != null)
                    {
                    	player.TutorialData.complete(TutorialData.CombatInitialTargetIntro, false);
                    	player.TutorialData.addPending(TutorialData.CommandRankDrill, false);
                    }

                    // Index 1 produces the events "combat2_end" and "combat2_won".
                    utils.StatsManager.tutorial("combat" + (i + 1) + "_end");
                    utils.StatsManager.tutorial("combat" + (i + 1) + "_won");
                    
                    // Clearing bit i marks this target as beaten, and completedAllInitialTargets
                    // reads these bits.
                    player.InitialTargets = utils.Bits.reset(player.InitialTargets, i);
                }

                if (completedAllInitialTargets(player))
                {
                    player.TutorialData.addPending(TutorialData.ComplexIntroMeta, false);

                    player.TutorialData.addPending(TutorialData.GetMoreMechsMeta, false);
                }
            }
        }

        public static void lose(Tutorial.InitialTarget target)
        {
            if (target != null)
            {
                int i = Tutorial.InitialTargets.IndexOf(target);

                utils.StatsManager.tutorial("combat" + (i + 1) + "_end");
                utils.StatsManager.tutorial("combat" + (i + 1) + "_lose");
            }
        }

        /// <summary>
        /// Returns true when none of the first Count bits are set, and also when the list is empty.
        /// Bits above Count are ignored.
        /// </summary>
        static bool completedAllInitialTargets(world.Player player)
        {
            for (int i = 0; i < Tutorial.InitialTargets.Count; ++i)
            {
                if (utils.Bits.isSet(player.InitialTargets, i))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 1.0, meaning no change, unless combatInit set UseDamageModifier and both the
        /// target and DamageModifiers are present.
        /// </summary>
        public static float getDamageMultiplier( string target )
	    {
		    float result = 1.0f;
		    if (UseDamageModifier && target != null && DamageModifiers != null)
		    {
			    result = DamageModifiers.getModifier(target, Modifiers.Type.All, true);
		    } 
		    return result;
	    }

        /// <summary>
        /// Attempts 0 and 1 need botLevel to equal levels[levelIndex]. Attempts 2 and 3 accept any
        /// level in the array. Later attempts always pass. On a miss, failure receives the expected
        /// level or levels. With levels {3,5}, levelIndex 0 and botLevel 5, attempt 1 fails with
        /// {3} and attempt 2 succeeds.
        /// </summary>
        static bool matchesCommandRanks(int botLevel, int[] levels, int levelIndex, int attempts, ref object failure)
        {
            switch (attempts)
            {
                case 0:
                case 1:
                    if (botLevel == levels[levelIndex])
                        return true;
                    
                    failure = new int[1] { levels[levelIndex] };
                    break;
                
                case 2:
                case 3:
                    if (Array.IndexOf(levels, botLevel) >= 0)
                        return true;

                    failure = levels;
                    break;

                default:
                    return true;
            }
            
            return false;
        }
		
		
		public static bool shouldShowCommandRankUpgradeIntro()
		{
            var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            if (player.TutorialData.hasPending(TutorialData.CommandRankDrill))
            {
                // Checks whether the player can afford the next rank up; at rank 4, for example,
                // that is the cost of rank 5.
                var level = player.CommandRank + 1;
                var cost = BalanceSettings.CommandRank.getCost(level);

                if (player.canBuy(cost) == world.Player.EBuyResult.Success)
                {
                    return true;
                }
		    }
			return false;
		}
		
		/// <summary>
		/// Returns true only when ComplexIntroMeta is done and SecondRigIntro is not, hangar02 can
		/// be upgraded, and at least two sectors are owned. In world mode the sequence chosen
		/// depends on whether a hangar02 already exists. sequenceName is left unchanged when the
		/// method returns false.
		/// </summary>
		public static bool shouldShowHangarUpgradeIntro(ref string sequenceName, bool meta)
		{
            var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
            if (player.TutorialData.isDone(TutorialData.ComplexIntroMeta) && 
				!player.TutorialData.isDone(TutorialData.SecondRigIntro))
            {
				var t = ObjectTemplate.getTemplate("hangar02");
                if (player.canUpgrade(t) == world.Player.EBuyResult.Success)
                {
					var data = metaMap.MetaData.getMetaData(world.UserSerialization.ELocation.Home);

					var numSectors = data.totalSectorsOwned();
					if (numSectors >= 2)
					{
						if (meta)
						{
							sequenceName = "secondRigIntroMeta";
						}
						else
						{
	                    	if (Engine.ObjectManager.instance.count("hangar02", false, false, true) > 0)
							{
								sequenceName = "getSecondRig";
							}
							else
							{
								sequenceName = "secondRigIntroWorld";
							}
						}
                        return true;
	                }
				}
			}
			
            return false;
		}

        public static void Restart()
        {
            tutorial.Objectives.Restart();
            
			// Resets every bubble aimed at the current combat's target user and tells the server
			// through rpc.Tutorial.bubble.
			if (BubbleTemplate.Templates != null && world.Player.loaded() )
            {
                var player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);

                foreach (var t in BubbleTemplate.Templates)
                {
                    if (t.TargetUsers != null && Array.IndexOf(t.TargetUsers, combat.CombatState.TargetUserId) >= 0)
                    {
                        // The local bubble reset needs a player, but the rpc is sent either way.
                        if (player != null)
                            player.BubbleData.reset(t.Id);

                        rpc.Tutorial.bubble(t.Id, false);
                    }
                }
            }

            if (CurrentTutorialExecuter != null)
            {
                GameObject.Destroy(CurrentTutorialExecuter);
                CurrentTutorialExecuter = null;
            }
        }

        /// <summary>
        /// A combat counts as a tutorial combat if a tutorial target was set, or if the target user
        /// id matches any initial target's Target.
        /// </summary>
        public static bool isTutorialCombat()
        {
            if (combat.CombatState.TutorialTarget != null)
                return true;
            
            if (getInitialTargetFromTargetUserId() != null)
                return true;
            
            return false;
        }

        /// <summary>
        /// Returns the first match in list order. The list must have been loaded by Init, because a
        /// foreach over null throws.
        /// </summary>
        public static Tutorial.InitialTarget getInitialTargetFromTargetUserId()
        {
            foreach( var target in Tutorial.InitialTargets )
            {
                if( combat.CombatState.TargetUserId == target.Target )
                    return target;
            }
            
            return null;
        }
    }
}
