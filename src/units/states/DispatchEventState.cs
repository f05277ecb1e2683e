/*
 * Raises StateDispatcher.OnStateEvent once with the owner's instance ID and a fixed string. It
 * succeeds on its first update even when nothing is subscribed.
 */
using Engine;

namespace units.states {
  public class DispatchEventState : State {
    private string m_data;

    public DispatchEventState( string success, string data ) :
    base( success, string.Empty ) {
      m_data = data;
    }

    public override State.EResult update( float time ) {
      if ( StateDispatcher.instance.OnStateEvent == null ) {
        return EResult.ESuccess;
      }
      StateDispatcher.instance.OnStateEvent( Owner.GetInstanceID(), m_data );
      return EResult.ESuccess;
    }
  }
}
