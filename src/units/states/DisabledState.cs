/*
 * Holds a unit in place until StateDispatcher raises OnRestore with this state's id. The data
 * passed to enter names the next state, and Success returns it in place of a constructor value.
 */
using Engine;

namespace units.states {
  /// <summary>
  /// aggregate state for all beams. use as a standin when laser is disabled
  /// </summary>
  public class DisabledState : State {
    private string m_exitState;
    private int m_id;
    private bool m_done;

    public DisabledState( int id )
      : base( null, null ) {
      m_id = id;
    }

    public override State.EResult enter( object data ) {
      // The cast requires data to be a string or null.
      m_exitState = ( string )data;
      m_done = false;
      // Subscribing in enter and removing in exit ties the handler to the time the state is
      // active.
      StateDispatcher.instance.OnRestore += onRestore;

      return base.enter( data );
    }

    public override void exit( Statemachine.EExitState exitState ) {
      StateDispatcher.instance.OnRestore -= onRestore;
      base.exit( exitState );
    }

    public override EResult update( float time ) {
      if ( m_done ) {
        return State.EResult.ESuccess;
      }

      return base.update( time );
    }

    public override string Success {
      get { return m_exitState; }
    }

    /// <summary>
    /// Restores for other ids are ignored.
    /// </summary>
    private void onRestore( int id, object data ) {
      if ( id == m_id ) {
        m_done = true;
      }
    }
  }
}
