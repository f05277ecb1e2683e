using Engine;
using combat;

namespace units.states {
  /// <summary>
  /// Holds a mech still while its special ability runs (or while an ability holds it idle), as
  /// PauseMoveState does. When the ability is complete, the mech goes on moving (success) if a
  /// move order came in the meantime, else it goes back to idle (failure).
  /// </summary>
  public class SpecialAbilityIdleState : PauseMoveState {
    private bool m_moveOrdered;

    public SpecialAbilityIdleState( string success, string failure, Statemachine stateMachine, PlayerAI ai )
      : base( success, failure, stateMachine, ai ) {
    }

    public override State.EResult enter( object data ) {
      m_moveOrdered = false;
      StateDispatcher.instance.OnSetDestination += onSetDestination;
      return base.enter( data );
    }

    protected override State.EResult finished() {
      return m_moveOrdered ? EResult.ESuccess : EResult.EFailure;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      StateDispatcher.instance.OnSetDestination -= onSetDestination;
      base.exit( exitState );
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
