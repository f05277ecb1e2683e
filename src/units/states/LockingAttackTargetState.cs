using Engine;

namespace units.states {
  /// <summary>
  /// Attack of an upper body that holds its target: the owner hears "lock"
  /// (LockingUpperBodyAI.LOCK, a state event) when the attack starts and "unlock" when it ends,
  /// whichever way it ends.
  /// </summary>
  public class LockingAttackTargetState : StaticAttackTargetState {
    private int m_lockId;

    public LockingAttackTargetState( string success, string failure, UnitAI ai ) :
      base( success, failure, ai ) {
    }

    public override State.EResult enter( object data ) {
      m_lockId = Owner.GetInstanceID();
      sendLock( LockingUpperBodyAI.LOCK );
      return base.enter( data );
    }

    public override void exit( Statemachine.EExitState exitState ) {
      base.exit( exitState );
      sendLock( LockingUpperBodyAI.UNLOCK );
    }

    private void sendLock( string data ) {
      if ( StateDispatcher.instance.OnStateEvent != null ) {
        StateDispatcher.instance.OnStateEvent( m_lockId, data );
      }
    }
  }
}
