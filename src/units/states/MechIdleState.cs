using Engine;
using UnityEngine;
using world;

namespace units.states {
  /// <summary>
  /// A mech standing still. Every CHECK_TIMEOUT seconds it checks that it is not standing on
  /// another unit or a blocked cell; if it is, it takes the nearest clear position as its
  /// destination and moves there (success).
  /// </summary>
  public class MechIdleState : State {
    private const float CHECK_TIMEOUT = 0.5f;
    /// <summary>
    /// A clear position closer than this is where the mech already stands.
    /// </summary>
    private const float AVOID_DISTANCE = 0.5f;

    private PlayerAI m_ai;
    private float m_timeout;
    private int m_id;

    public MechIdleState( string success, PlayerAI ai )
      : base( success, null ) {
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = m_ai.gameObject.GetInstanceID();
      m_timeout = CHECK_TIMEOUT;
      StateDispatcher.setAnimation( m_id, MechAnimController.EMode.Idle, true );
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      m_timeout -= time;
      if ( m_timeout > 0f ) {
        return EResult.EContinue;
      }
      m_timeout = CHECK_TIMEOUT;
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      Vector3 clear = WorldGrid.instance.getClearPos( store.position, m_id, 0, false, m_ai.attacker(), m_ai.Large, null );
      Vector3 delta = clear - store.position;
      delta.y = 0f;
      if ( delta.magnitude > AVOID_DISTANCE ) {
        m_ai.Destination = clear;
        return EResult.ESuccess;
      }
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      StateDispatcher.setAnimation( m_id, MechAnimController.EMode.Idle, false );
      base.exit( exitState );
    }
  }
}
