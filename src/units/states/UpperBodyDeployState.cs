using Engine;

namespace units.states {
  /// <summary>
  /// The upper body of a mech that is landing: it does not aim (the biped's active flag is off)
  /// until the deploy time is over, then it starts looking for targets (success).
  /// </summary>
  public class UpperBodyDeployState : State {
    private float m_seconds;
    private float m_timeout;

    public UpperBodyDeployState( string success, float seconds )
      : base( success, null ) {
      m_seconds = seconds;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_timeout = m_seconds;
      if ( BipedController.OnBipedState != null ) {
        BipedController.OnBipedState( Owner.GetInstanceID(), BipedController.EState.Active, false );
      }
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      m_timeout -= time;
      if ( m_timeout <= 0f ) {
        return EResult.ESuccess;
      }
      return EResult.EContinue;
    }
  }
}
