using Engine;

namespace combat.projectile {
  /// <summary>
  /// The end state of a child state machine: its first update exits the machine, so the state
  /// that runs the machine sees a result other than EContinue and moves on. Entering it
  /// continues, so a machine that reaches it while it is being set up is still running.
  /// </summary>
  public class ExitState : State {
    public ExitState()
      : base( null, null ) {
    }

    public override State.EResult enter( object data ) {
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      return EResult.EExit;
    }
  }
}
