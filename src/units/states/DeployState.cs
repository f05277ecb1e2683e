using Engine;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// A mech landing on the battlefield: while it deploys it cannot be targeted (the AI's
  /// Deploying flag) and takes no orders. The deploy time counts from its drop pod's impact (the
  /// deploy animation); after it, it goes to idle (success), or straight to moving (failure) if it
  /// was given a move order while deploying.
  /// </summary>
  public class DeployState : State {
    private PlayerAI m_ai;
    private float m_seconds;
    private float m_timeout;
    private int m_id;
    private bool m_moveOrdered;
    private bool m_landed;

    public DeployState( string success, string failure, PlayerAI ai, float seconds )
      : base( success, failure ) {
      m_ai = ai;
      m_seconds = seconds;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = m_ai.gameObject.GetInstanceID();
      m_timeout = m_seconds;
      m_moveOrdered = false;
      m_landed = false;
      m_ai.Deploying = true;
      StateDispatcher.instance.OnSetDestination += onSetDestination;
      StateDispatcher.instance.OnSetAnimation += onSetAnimation;
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      // Parked out of view until its drop pod lands.
      if ( !m_landed ) {
        return EResult.EContinue;
      }
      m_timeout -= time;
      if ( m_timeout <= 0f ) {
        if ( m_moveOrdered ) {
          return EResult.EFailure;
        }
        // Where it landed is where it stands until it is given an order.
        m_ai.Destination = m_ai.transform.position;
        return EResult.ESuccess;
      }
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      StateDispatcher.instance.OnSetDestination -= onSetDestination;
      StateDispatcher.instance.OnSetAnimation -= onSetAnimation;
      m_ai.Deploying = false;
      base.exit( exitState );
    }

    private void onSetDestination( int id, object data ) {
      if ( id == m_id ) {
        m_moveOrdered = true;
      }
    }

    private void onSetAnimation( int id, MechAnimController.EMode mode, bool set, bool time, float seconds ) {
      if ( id == m_id && mode == MechAnimController.EMode.Deploy && set ) {
        m_landed = true;
      }
    }
  }
}
