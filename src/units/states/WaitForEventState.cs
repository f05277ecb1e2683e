/*
 * State that returns continue until a state event arrives with its owner's id and exactly the
 * configured name, then returns success on the next update. enter subscribes to the dispatcher and
 * exit unsubscribes. An event sent while the state is not entered is missed, and exit must run to
 * detach the handler.
 */
using Engine;

namespace units.states {
  /// <summary>
  /// Waits until the owner hears the named state event (StateDispatcher.OnStateEvent, e.g. a
  /// weapon's "artilleryProjectileComplete"), then succeeds.
  /// </summary>
  public class WaitForEventState : State {
    private string m_event;
    private int m_id;
    private bool m_received;

    public WaitForEventState( string success, string eventName )
      : base( success, string.Empty ) {
      m_event = eventName;
    }

    public override State.EResult enter( object data ) {
      // Taken at entry, because events are matched only by this id.
      m_id = Owner.GetInstanceID();
      // Cleared on each entry, so an event from an earlier run of the state does not count.
      m_received = false;
      StateDispatcher.instance.OnStateEvent += onStateEvent;
      return base.enter( data );
    }

    public override State.EResult update( float time ) {
      return m_received ? EResult.ESuccess : EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      StateDispatcher.instance.OnStateEvent -= onStateEvent;
      base.exit( exitState );
    }

    private void onStateEvent( int id, string data ) {
      if ( id == m_id && data == m_event ) {
        m_received = true;
      }
    }
  }
}
