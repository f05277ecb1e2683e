/*
 * Starts a battle from the mech bay. start logs tutorial stats, plays the power cell effect and
 * fades out over 0.4 s. When the fade ends the bay closes, store lights give way to game lights
 * and combat begins.
 */
using UnityEngine;

using utils;
using settings;
 
namespace world.ui.mechbay
{
	public class StartCombat
	{
		public static void start()
		{
			dispatchStats();

			MechGridSlot.playPowerCellActivate();

			NGUIUtils.TUTORIAL_SINGULAR = NGUIUtils.Windows;
			rendering.FullScreenFade.FadeOut(onFadeToCombatComplete, 0.4f, true, false);
		}

		private static void onFadeToCombatComplete()
		{
			MechBayController.Instance.close();
			NGUIUtils.TUTORIAL_SINGULAR = null;

			utils.UnityUtils.StoreLightsEnabled(false);
			utils.UnityUtils.GameLightsEnabled(true);

			combat.CombatDispatcher.instance.OnStart();
		}

		private static void dispatchStats()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			// Each tutorial step is logged and completed only when it is not yet done.
			if(combat.CombatState.Mechs.Count == 2 && !player.TutorialData.isDone( 15 ))
			{
				StatsManager.tutorial( "Step20_enter_fight_with_2_rigs" );
				player.TutorialData.complete( 15, false );				
			}

			//Step18_enter_4th_battle_after_Rig_Selection
			if( !player.TutorialData.isDone( 27 ) )
			{
				StatsManager.tutorial( "Step18_enter_4th_battle_after_Rig_Selection" );
				player.TutorialData.complete( 27, false );
			}
		}
	}
}
