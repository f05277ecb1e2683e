/*
 * Picks the first real phase of a combat on its first update, after blocking input, clearing all
 * fades and fading in. Live mode goes to Flyby unless the tutorial target disables it, in which
 * case it goes to Start. Visit and Scout go to Scout with scout music, and any other mode goes to
 * Start with the music from CombatState.
 */
using UnityEngine;
using utils;
using world;
using settings;
using rendering;

namespace combat.phase
{
  public class Init : Phase
  {
    // ----- Methods -----

    public Init()
    {
    }

    public override void update( float time, CombatInstance instance )
    {
      base.update( time, instance );

      // No input until things are ready.
      CombatState.PhaseState = CombatState.EPhaseState.NotActive;
      FullScreenFade.DestroyAllFades();
      FullScreenFade.FadeIn( 0.4f );

      if ( CombatState.Mode == CombatState.EMode.Live )
      {
        if ( CombatState.TutorialTarget != null &&
             CombatState.TutorialTarget.DisableFlyby )
        {
          instance.setPhase( new Start() );
        }
        else
        {
          // Loadout music plays only outside the tutorial; a tutorial flyby keeps whatever music
          // is already playing.
          if ( CombatState.TutorialTarget == null )
          {
            Engine.audio.AudioManager.Instance.playMusic( "loadoutMusic" );
          }
          instance.setPhase( new Flyby( false ) );
        }
      }
      else if ( CombatState.Mode == CombatState.EMode.Visit )
      {
        Engine.audio.AudioManager.Instance.playMusic( "scoutMusic" );
        instance.setPhase( new Scout() );
      }
      else if ( CombatState.Mode == CombatState.EMode.Scout )
      {
        Engine.audio.AudioManager.Instance.playMusic( "scoutMusic" );
        instance.setPhase( new Scout() );
      }
      else
      {
        Engine.audio.AudioManager.Instance.playMusic( CombatState.getMusic() );
        instance.setPhase( new Start() );
      }
    }
  }
}
