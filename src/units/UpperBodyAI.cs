/*
 * Runs a second state machine for a unit's upper body, separate from the owner's main AI, and
 * registers it with the shared AI process during construction, starting in deploy. Deploy and
 * reinforce both wait PlayerAI.DEPLOY_TIMEOUT and then move to findTarget, which leads to
 * attackTarget; the special-ability state also returns to findTarget. The public methods only
 * force a state, and dispose clears the machine, so it is the last call.
 */
using UnityEngine;

namespace units {
  public class UpperBodyAI {
    private Engine.Statemachine m_stateMachine;

    public UpperBodyAI(GameObject owner, UnitAI parent) {
      m_stateMachine = new Engine.Statemachine(owner, "UpperBodyAI");
      string initialState = createStates(m_stateMachine, parent);
      m_stateMachine.addState("idle", new units.states.IdleState());
      CombatInstance.AIProcess.addStateMachine(m_stateMachine, initialState);
    }

    public void dispose() {
      CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
      m_stateMachine = null;
    }

    /// <summary>
    /// Adds states to m_stateMachine rather than to the argument, but the constructor passes that
    /// same object. Returns the name of the initial state.
    /// </summary>
    protected virtual string createStates(Engine.Statemachine statemachine, UnitAI parent) {
      m_stateMachine.addState("deploy", new units.states.UpperBodyDeployState("findTarget", PlayerAI.DEPLOY_TIMEOUT));
      m_stateMachine.addState("reinforce", new units.states.WaitState("findTarget", PlayerAI.DEPLOY_TIMEOUT));
      m_stateMachine.addState("findTarget", new units.states.UpperBodyFindTargetState("attackTarget", parent));
      m_stateMachine.addState("attackTarget", new units.states.StaticAttackTargetState("findTarget", "findTarget", parent));
      m_stateMachine.addState("specialAbility", new units.states.SpecialAbilityState("findTarget", "findTarget"));

      return "deploy";
    }

    public void doSpecialAbility(combat.CombatDispatcher.SpecialAbilityData specialAbilityData) {
      // The ability data is not used; only the state switch happens.
      m_stateMachine.setState("specialAbility");
    }

    public void reinforce() {
      m_stateMachine.setState("reinforce");
    }

    public void Activate(bool enable) {
      if (enable) {
        m_stateMachine.setState("findTarget");
      } else {
        m_stateMachine.setState("idle");
      }
    }
  }
}
