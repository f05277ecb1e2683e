using Engine;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// Keeps the weapon on the target and fires it: the source transform keeps turning after the
  /// target, and the weapon shoots whenever the target is inside its aim angle and in range.
  /// Failure as soon as the target is gone, out of range, or out of reach of a unit that cannot
  /// turn, so the machine around it goes back to rotating or moving.
  /// </summary>
  public class AimAtTargetState : State {
    private UnitAI m_ai;
    private int m_id;

    public AimAtTargetState( string success, string failure, UnitAI ai )
      : base( success, failure ) {
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      return aim( 0f );
    }

    public override State.EResult update( float time ) {
      return aim( time );
    }

    private State.EResult aim( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      int target = m_ai.Target;
      ObjectManager.Store targetStore = ObjectManager.instance.getStore( target );
      if ( targetStore == null || m_ai.Weapon == null ) {
        return EResult.EFailure;
      }
      Vector3 destination = Vector3.zero;
      if ( m_ai.GetRange( store, targetStore, ref destination ) != UnitAI.ERange.EInRange ) {
        return EResult.EFailure;
      }
      Vector3 targetPos = targetStore.position;
      if ( BipedController.OnBipedLook != null ) {
        BipedController.OnBipedLook( m_id, targetPos );
      }
      Transform source = m_ai.SourceTransform;
      if ( source != null ) {
        float rotateSpeed = store.locomotor != null ? store.locomotor.RotateSpeed : 0f;
        if ( rotateSpeed > 0f ) {
          Movement.turnTowards( source, targetPos, rotateSpeed * time );
        }
        if ( !Movement.inAngle( source, targetPos, m_ai.Weapon.Template.AimAngleRadians ) ) {
          return rotateSpeed > 0f ? EResult.EContinue : EResult.EFailure;
        }
      }
      m_ai.Weapon.shoot( target );
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      if ( m_ai.Weapon != null ) {
        m_ai.Weapon.stop();
      }
      base.exit( exitState );
    }
  }
}
