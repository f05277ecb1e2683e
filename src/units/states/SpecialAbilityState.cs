using Engine;
using combat;

namespace units.states {
  /// <summary>
  /// The upper body of a mech while its special ability runs: it drops its target and stops
  /// aiming, and goes back to looking for targets once the ability reports it is complete
  /// (success) or when the ability is cancelled (failure).
  /// </summary>
  public class SpecialAbilityState : State {
    /// <summary>
    /// Longest wait when the ability never reports back, in seconds.
    /// </summary>
    private const float MAX_WAIT = 10f;

    private int m_id;
    private float m_timeout;
    private bool m_done;
    private bool m_cancelled;

    public SpecialAbilityState( string success, string failure )
      : base( success, failure ) {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      m_done = false;
      m_cancelled = false;
      m_timeout = MAX_WAIT;
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store != null ) {
        store.unitAi.Target = int.MinValue;
      }
      if ( BipedController.OnBipedState != null ) {
        BipedController.OnBipedState( m_id, BipedController.EState.Active, false );
      }
      CombatDispatcher.instance.OnSpecialAbilityComplete += onSpecialAbilityComplete;
      CombatDispatcher.instance.OnSpecialAbilityExecute += onSpecialAbilityExecute;
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      m_timeout -= time;
      if ( m_cancelled ) {
        return EResult.EFailure;
      }
      if ( m_done || m_timeout <= 0f ) {
        return EResult.ESuccess;
      }
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      CombatDispatcher.instance.OnSpecialAbilityComplete -= onSpecialAbilityComplete;
      CombatDispatcher.instance.OnSpecialAbilityExecute -= onSpecialAbilityExecute;
      base.exit( exitState );
    }

    private void onSpecialAbilityComplete( int id, object data ) {
      if ( id == m_id && data == null ) {
        m_done = true;
      }
    }

    /// <summary>
    /// An execute with no ability is a cancel (see AbilityActive).
    /// </summary>
    private void onSpecialAbilityExecute( int id, object data ) {
      if ( id == m_id && data == null ) {
        m_cancelled = true;
      }
    }
  }
}
