using Engine;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// Turns the AI's source transform (a turret, or the unit itself) towards its target at the
  /// unit's rotate speed, and tells the biped controller where to look. Success once the target
  /// is inside the weapon's aim angle; failure when the target is gone, or when the unit cannot
  /// turn and the target is outside the angle.
  /// </summary>
  public class RotateToTargetState : State {
    private UnitAI m_ai;
    private int m_id;

    public RotateToTargetState( string success, string failure, UnitAI ai )
      : base( success, failure ) {
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      // Failure is only given from update: a machine whose failure comes back to this state
      // (AttackTargetState) would otherwise enter it again and again at once.
      State.EResult result = rotate( 0f );
      return result == EResult.EFailure ? EResult.EContinue : result;
    }

    public override State.EResult update( float time ) {
      return rotate( time );
    }

    private State.EResult rotate( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      ObjectManager.Store targetStore = ObjectManager.instance.getStore( m_ai.Target );
      if ( targetStore == null || m_ai.Weapon == null ) {
        return EResult.EFailure;
      }
      Vector3 targetPos = targetStore.position;
      if ( BipedController.OnBipedLook != null ) {
        BipedController.OnBipedLook( m_id, targetPos );
      }
      Transform source = m_ai.SourceTransform;
      if ( source == null ) {
        return EResult.ESuccess;
      }
      float rotateSpeed = store.locomotor != null ? store.locomotor.RotateSpeed : 0f;
      if ( rotateSpeed > 0f ) {
        Movement.turnTowards( source, targetPos, rotateSpeed * time );
      }
      if ( Movement.inAngle( source, targetPos, m_ai.Weapon.Template.AimAngleRadians ) ) {
        return EResult.ESuccess;
      }
      return rotateSpeed > 0f ? EResult.EContinue : EResult.EFailure;
    }
  }
}
