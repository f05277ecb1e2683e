using Engine;

namespace combat.projectile {
  /// <summary>
  /// The end state of a child state machine: entering it exits the machine, so the state that
  /// runs the machine sees a result other than EContinue and moves on.
  /// </summary>
  public class ExitState : State {
    public ExitState()
      : base( null, null ) {
    }

    public override State.EResult enter( object data ) {
      return EResult.EExit;
    }

    public override State.EResult update( float time ) {
      return EResult.EExit;
    }
  }
}
