using Engine;
using combat;

namespace units.states {
  /// <summary>
  /// The upper body of a mech while its special ability runs: it drops its target and stops
  /// aiming. The ability sent off (CombatDispatcher.OnSpecialAbilityExecute) is executed and
  /// updated here, on the AI thread, until it is done; then it is disposed and reported complete,
  /// and the upper body goes back to looking for targets (success). A cancelled ability, or one
  /// that finds nothing to execute on, ends it too (failure).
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
    private units.SpecialAbility m_ability;
    private bool m_executed;

    public SpecialAbilityState( string success, string failure )
      : base( success, failure ) {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      m_done = false;
      m_cancelled = false;
      m_ability = null;
      m_executed = false;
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
      if ( m_ability != null ) {
        if ( !m_executed ) {
          m_executed = true;
          if ( !m_ability.execute() ) {
            complete();
            return EResult.EFailure;
          }
        } else if ( m_ability.update( time ) ) {
          complete();
        }
      }
      if ( m_done || m_timeout <= 0f ) {
        return EResult.ESuccess;
      }
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      if ( m_ability != null ) {
        m_ability.dispose();
        m_ability = null;
      }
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
    /// The ability is done: it goes (its OnExit tells the ability's layer) and its owner's states
    /// hear that it is complete.
    /// </summary>
    private void complete() {
      m_ability.dispose();
      m_ability = null;
      if ( CombatDispatcher.instance.OnSpecialAbilityComplete != null ) {
        CombatDispatcher.instance.OnSpecialAbilityComplete( m_id, null );
      }
    }

    /// <summary>
    /// The ability sent off, which the next update executes; an execute with no ability is a
    /// cancel (see AbilityActive).
    /// </summary>
    private void onSpecialAbilityExecute( int id, object data ) {
      if ( id == m_id ) {
        if ( data == null ) {
          m_cancelled = true;
        } else {
          m_ability = data as units.SpecialAbility;
        }
      }
    }
  }
}
