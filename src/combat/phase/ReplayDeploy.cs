/*
 * Deploys the recorded mechs for a replay. Each update advances replay time and executes events,
 * and replayed OnPlayerStart events add deploy positions. The base Deploy update runs only once
 * ground positions exist, and start moves on to ReplayBattle.
 */
using Engine;
using world;
using units;
using combat.replay;
using utils;
using UI;
using rendering;
using UnityEngine;
using settings;

namespace combat.phase
{
  public class ReplayDeploy : Deploy
  {
    // ----- Methods -----

    public ReplayDeploy( CombatInstance instance )
    {
      // Set in the constructor so the back button works even before init runs.
      ProcessManager.setOnBack( instance.OnBackButton );
    }

    public override void init()
    {
      base.init();

      CombatDispatcher.instance.OnPlayerStart += onPlayerStart;
    }

    public override void dispose()
    {
      CombatDispatcher.instance.OnPlayerStart -= onPlayerStart;

      base.dispose();
    }

    private void onPlayerStart( object data )
    {
      deployPositionAdded( (Vector3)data );
    }

    public override void update( float time, CombatInstance instance )
    {
      CombatState.Replay.updateTime( time );

      // make sure objects are done processing e.g. start of match processes
      CombatState.Replay.execute();

      // Until a replayed start event sets up ground positions, the base deploy logic is held back.
      if ( m_groundPositions != null )
      {
        base.update( time, instance );
      }
    }

    protected override void start( CombatInstance instance, bool allMechs )
    {
      base.start( instance, allMechs );

      instance.setPhase( new ReplayBattle() );
    }
  }
}
