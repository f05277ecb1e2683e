/*
 * Opens the combat mech bay and waits for CombatDispatcher's OnStart. It then resumes rendering,
 * shows the HUD, refreshes the pause button and sets the camera's start height. Next it sets the
 * back button to the instance's handler, or to none when the tutorial forbids leaving combat, and
 * moves to Start.
 */
using rendering;
using UI;
using UnityEngine;
using utils;
using world.ui.mechbay;

namespace combat.phase
{
  public class Loadout : Phase
  {
    // ----- Variables -----

    private CombatInstance m_instance = null;

    // ----- Methods -----
    public Loadout( CombatInstance instance )
    {
      // Stored because onStart gets no instance but must change the phase.
      m_instance = instance;
    }

    public override void init()
    {
      base.init();

      CombatDispatcher.instance.OnStart += onStart;

      MechBayController.Create( true,
                                null,
                                null,
                                null,
                                "hangar_combat" );

      FullScreenFade.FadeIn( 0.4f, false );
    }

    public override void update( float time, CombatInstance instance )
    {
      base.update( time, instance );

      // Drives the mech bay through the layer stack while this phase is active.
      Engine.LayerManager.Current.update( time );
    }

    public override void dispose()
    {
      CombatDispatcher.instance.OnStart -= onStart;

      base.dispose();
    }

    private void onStart()
    {
      UnityUtils.pauseRendering( false );

      UIDispatcher.Instance.showHud( true );

      m_instance.updatePauseButton();
      world.WorldCamera.instance.setInitialHeight();

      if ( world.tutorial.TutorialManager.allowCombatExit() )
      {
        Engine.ProcessManager.setOnBack( m_instance.OnBackButton );
      }
      else
      {
        Engine.ProcessManager.setOnBack( null );
      }

      m_instance.setPhase( new Start() );
    }
  }
}
