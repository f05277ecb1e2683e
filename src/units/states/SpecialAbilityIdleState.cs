using Engine;
using UnityEngine;
using combat;

namespace units.states {
  /// <summary>
  /// Holds a mech still while its special ability runs (or while an ability holds it idle).
  /// When the ability is complete, the mech goes on moving (success) if a move order came in
  /// the meantime, else it goes back to idle (failure).
  /// </summary>
  public class SpecialAbilityIdleState : State {
    /// <summary>
    /// Longest hold when the ability never reports back, in seconds.
    /// </summary>
    private const float MAX_HOLD = 10f;

    private Statemachine m_stateMachine;
    private PlayerAI m_ai;
    private int m_id;
    private float m_timeout;
    private bool m_done;
    private bool m_moveOrdered;

    public SpecialAbilityIdleState( string success, string failure, Statemachine stateMachine, PlayerAI ai )
      : base( success, failure ) {
      m_stateMachine = stateMachine;
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = m_ai.gameObject.GetInstanceID();
      m_done = false;
      m_moveOrdered = false;
      m_timeout = MAX_HOLD;
      Movement.setMoving( m_id, false );
      CombatDispatcher.instance.OnSpecialAbilityComplete += onSpecialAbilityComplete;
      StateDispatcher.instance.OnSetDestination += onSetDestination;
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      m_timeout -= time;
      if ( m_done || m_timeout <= 0f ) {
        return m_moveOrdered ? EResult.ESuccess : EResult.EFailure;
      }
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      CombatDispatcher.instance.OnSpecialAbilityComplete -= onSpecialAbilityComplete;
      StateDispatcher.instance.OnSetDestination -= onSetDestination;
      base.exit( exitState );
    }

    private void onSpecialAbilityComplete( int id, object data ) {
      if ( id == m_id && data == null ) {
        m_done = true;
      }
    }

    /// <summary>
    /// The AI has already stored the new destination; the state only notes that there is one.
    /// </summary>
    private void onSetDestination( int id, object data ) {
      if ( id == m_id ) {
        m_moveOrdered = true;
      }
    }
  }
}
