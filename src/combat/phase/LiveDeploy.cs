/*
 * Handles the live deploy step before battle. It takes the player's start position from
 * OnPlayerStart and creates a fresh deploy-time table when power cells are in use. Each added
 * deploy point is recorded as a replay Start event. update advances replay time, layers, input and
 * camera before the base Deploy logic runs, and start hands over to battlePhase(). TutorialDeploy
 * overrides battlePhase() and Layer() to swap in its own battle phase and idle layer.
 */
using combat.replay;
using Engine;
using units;
using UnityEngine;

namespace combat.phase
{
  public class LiveDeploy : Deploy
  {
    // ----- Methods -----

    public LiveDeploy()
    {
    }

    public override void init()
    {
      base.init();

      CombatDispatcher.instance.OnPlayerStart += onPlayerStart;

      if ( CombatState.shouldUsePowerCells() )
      {
        CombatState.instance.DeployTimes = new System.Collections.Generic.Dictionary<string, long>();
      }

      LayerManager.Current.addLayer( Layer() );
    }

    public override void dispose()
    {
      CombatDispatcher.instance.OnPlayerStart -= onPlayerStart;

      base.dispose();
    }

    public override void update( float time, CombatInstance instance )
    {
      // Replay time is advanced first so events recorded by base.update below get the current
      // timestamp.
      CombatState.Replay.updateTime( time );

      LayerManager.Current.update( time );

      world.WorldInput.instance.update( time );
      world.WorldCamera.instance.update( time );

      base.update( time, instance );
    }

    private void onPlayerStart( object pos )
    {
      m_inputPosition = (Vector3)pos;
    }

    protected override void addStats( settings.Tutorial.InitialTarget initialTarget )
    {
      if ( initialTarget != null )
      {
        int index = settings.Tutorial.InitialTargets.IndexOf( initialTarget );
        // Stats names count from 1, so the first initial target reports combat1_start.
        utils.StatsManager.tutorial( "combat" + ( index + 1 ) + "_start" );
      }
    }

    protected override void deployPositionAdded( Vector3 pos )
    {
      base.deployPositionAdded( pos );

      CombatState.Replay.addEvent( new combat.replay.Start( pos ) );
    }

    protected override void start( CombatInstance instance, bool allMechs )
    {
      base.start( instance, allMechs );

      instance.setPhase( battlePhase() );
    }

    protected virtual Phase battlePhase()
    {
      return new LiveBattle();
    }

    protected virtual Layer Layer()
    {
      return new DeployIdle();
    }
  }
}
