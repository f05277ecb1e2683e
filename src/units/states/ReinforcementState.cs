using Engine;

namespace units.states {
  /// <summary>
  /// A reinforcement mech waiting off the battlefield until the player calls it in; once the AI
  /// is no longer a reinforcement it deploys (success).
  /// </summary>
  public class ReinforcementState : State {
    private PlayerAI m_ai;

    public ReinforcementState( string success, PlayerAI ai )
      : base( success, null ) {
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      return m_ai.Reinforcement ? EResult.EContinue : EResult.ESuccess;
    }

    public override State.EResult update( float time ) {
      return m_ai.Reinforcement ? EResult.EContinue : EResult.ESuccess;
    }
  }
}
