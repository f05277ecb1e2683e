/*
 * Extends Battle for a live fight and records it into CombatState.Replay. It adds a camera event
 * when the camera has moved, a Sync event every 2 seconds, and a Quit event when combat ends by
 * quitting or by the timer. It also reports each deployed power cell to the server.
 */
using combat.replay;
using UnityEngine;

namespace combat.phase
{
  public class LiveBattle : Battle
  {
    // ----- Variables -----

    private Vector3 m_lastCameraPos;
    private float m_cameraTimeout;

    private float m_syncTimeout;

    // ----- Methods -----
    public LiveBattle()
    {
    }

    public override void init()
    {
      base.init();

      CombatDispatcher.instance.OnEnd += onCombatEnd;

      // Starting at (-1,-1,-1) makes the first sample almost certainly more than 1 unit away, so
      // the opening camera position gets recorded.
      m_lastCameraPos = Vector3.one * -1f;
      m_cameraTimeout = 0;

      m_syncTimeout = 0;

      world.ui.bubble.BubbleManager.Instance.combatStarted();

      settings.TutorialSequences.SequenceTemplate battleSequence =
        settings.TutorialSequences.getTutorialBattleSequence();

      if ( battleSequence != null )
      {
        battleSequence.execute( -1 );
      }
    }

    public override void dispose()
    {
      CombatDispatcher.instance.OnEnd -= onCombatEnd;

      base.dispose();
    }

    public override void update( float time, CombatInstance instance )
    {
      world.WorldInput.instance.update( time );
      world.ui.bubble.BubbleManager.Instance.update( time, CombatState.TargetUserId );

      base.update( time, instance );

      m_cameraTimeout -= time;
      if ( m_cameraTimeout < 0 )
      {
        // Adding rather than resetting keeps a steady half-second rhythm: if the timer overshot to
        // -0.1, the next sample comes 0.4 seconds later.
        m_cameraTimeout += 0.5f;

        Vector3 position = world.WorldCamera.instance.Position;
        float distance = Vector3.Distance( m_lastCameraPos, position );
        // Moves of 1 unit or less are not recorded, which keeps small camera drift out of the
        // replay.
        if ( distance > 1f )
        {
          m_lastCameraPos = position;
          CombatState.Replay.addEvent( new CameraMove( position ) );
        }
      }

      m_syncTimeout -= time;
      if ( m_syncTimeout < 0 )
      {
        // Resetting to 2 rather than adding lets the sync interval slip by the frame overshoot
        // each time.
        m_syncTimeout = 2;

        CombatState.Replay.addEvent( new combat.replay.Sync() );
      }

      if ( CombatState.instance.DeployedId != null )
      {
        rpc.Mechs.usePowerCell( CombatState.instance.DeployedId,
                                CombatState.instance.DeployedVal,
                                utils.TimeUtils.getServerTime() );
        // Cleared after the call so each deployment is reported once.
        CombatState.instance.DeployedId = null;
      }
    }

    private void onCombatEnd( bool playerQuit, bool timerExpired )
    {
      if ( playerQuit || timerExpired )
      {
        CombatState.Replay.addEvent( new Quit() );
      }
    }
  }
}
