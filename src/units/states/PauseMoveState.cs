using Engine;
using combat;

namespace units.states {
  /// <summary>
  /// Holds a moving mech still while a special ability that stalls the AI runs, then goes back
  /// to moving (success) towards its destination, which a move order during the pause may have
  /// changed. The pause ends when the ability reports it is complete, or after the ability's
  /// pause timeout at the latest.
  /// </summary>
  public class PauseMoveState : State {
    /// <summary>
    /// Longest pause when the ability never reports back, in seconds.
    /// </summary>
    private const float MAX_PAUSE = 10f;

    private Statemachine m_stateMachine;
    private PlayerAI m_ai;
    protected int m_id;
    private float m_timeout;
    private bool m_done;

    public PauseMoveState( string success, string failure, Statemachine stateMachine, PlayerAI ai )
      : base( success, failure ) {
      m_stateMachine = stateMachine;
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = m_ai.gameObject.GetInstanceID();
      m_done = false;
      m_timeout = MAX_PAUSE;
      Movement.setMoving( m_id, false );
      CombatDispatcher.instance.OnSpecialAbilityComplete += onSpecialAbilityComplete;
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      m_timeout -= time;
      if ( m_done || m_timeout <= 0f ) {
        return finished();
      }
      return EResult.EContinue;
    }

    /// <summary>
    /// Where the mech goes once the ability is done: back to moving.
    /// </summary>
    protected virtual State.EResult finished() {
      return EResult.ESuccess;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      CombatDispatcher.instance.OnSpecialAbilityComplete -= onSpecialAbilityComplete;
      base.exit( exitState );
    }

    /// <summary>
    /// Null data marks the owner's ability as done.
    /// </summary>
    private void onSpecialAbilityComplete( int id, object data ) {
      if ( id == m_id && data == null ) {
        m_done = true;
      }
    }
  }
}
