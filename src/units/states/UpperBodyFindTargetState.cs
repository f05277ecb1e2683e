using Engine;
using combat;

namespace units.states {
  /// <summary>
  /// Waits for the AI to pick a target (its updateTarget runs every update) and goes on to
  /// attack it (success) once the target is alive and valid for the AI's weapon.
  /// </summary>
  public class UpperBodyFindTargetState : State {
    private UnitAI m_ai;
    private int m_id;

    public UpperBodyFindTargetState( string success, UnitAI ai )
      : base( success, null ) {
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null || m_ai.Weapon == null ) {
        return EResult.EContinue;
      }
      m_ai.updateTarget( m_id, time );
      int target = m_ai.Target;
      if ( target == int.MinValue || target == 0 ) {
        return EResult.EContinue;
      }
      ObjectManager.Store targetStore = ObjectManager.instance.getStore( target );
      if ( targetStore == null ) {
        return EResult.EContinue;
      }
      CombatUtils.ValidateResult result = m_ai.validateTarget( store.position, target, store, targetStore, CombatUtils.ValidateType.NewTarget );
      if ( result == CombatUtils.ValidateResult.Failure ) {
        return EResult.EContinue;
      }
      return EResult.ESuccess;
    }
  }
}
