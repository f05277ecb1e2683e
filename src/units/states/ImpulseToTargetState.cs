using Engine;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// Walks the unit straight at its target (or away from it when it is too close for the
  /// weapon) until the target is in range: success. Failure when the target is gone or the line
  /// of sight is lost, so the machine can turn again or find a path.
  /// </summary>
  public class ImpulseToTargetState : State {
    private int m_id;
    private bool m_moving;

    public ImpulseToTargetState( string success, string failure )
      : base( success, failure ) {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      m_moving = false;
      return move( 0f );
    }

    public override State.EResult update( float time ) {
      return move( time );
    }

    private State.EResult move( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      int target = store.unitAi.Target;
      ObjectManager.Store targetStore = ObjectManager.instance.getStore( target );
      if ( targetStore == null || store.unitAi.Weapon == null ) {
        return EResult.EFailure;
      }
      Vector3 destination = Vector3.zero;
      if ( store.unitAi.GetRange( store, targetStore, ref destination ) == UnitAI.ERange.EInRange ) {
        return EResult.ESuccess;
      }
      if ( !HasLOSToTargetState.hasLOS( m_id, store, target, targetStore ) ) {
        return EResult.EFailure;
      }
      if ( !m_moving ) {
        m_moving = true;
        Movement.setMoving( m_id, true );
      }
      Movement.step( m_id, store, destination, time );
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      if ( m_moving ) {
        m_moving = false;
        Movement.setMoving( m_id, false );
      }
      base.exit( exitState );
    }
  }
}
