using Engine;

namespace units.states {
  /// <summary>
  /// A state that does nothing and never ends: the machine rests here until it is sent to
  /// another state. It can also be named in a state machine template.
  /// </summary>
  public class IdleState : TemplateState {
    public IdleState() {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      return EResult.EContinue;
    }
  }
}
