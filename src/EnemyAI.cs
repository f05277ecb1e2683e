using System;
using UnityEngine;
using Engine;
using settings;
using units.states;

/// <summary>
/// AI of an enemy unit (a drone sent out by the opponent's spawners). It is registered as an
/// enemy unit, fires the weapon of its enemy template, and runs a state machine that looks for
/// the nearest player unit and attacks it (moving into range, rotating and firing), then looks
/// again once that target is gone.
/// </summary>
public class EnemyAI : UnitAI {
  /// <summary>
  /// A new target is looked for at most this often, in seconds.
  /// </summary>
  private const float NEW_TARGET_TIMEOUT = 1.0f;

  private EnemyTemplate m_template;
  private Statemachine m_stateMachine;
  private float m_newTargetTimeout;
  private bool m_registered;

  public EnemyAI() {
  }

  protected override void Start() {
    base.Start();
    ObjectManager.instance.registerEnemyUnit(gameObject);
    m_registered = true;

    if (m_template != null && m_template.Weapon != null) {
      Weapon = combat.Weapon.Create(gameObject, m_template.Weapon);
    }

    // Without a weapon the unit has nothing to attack with and only stands as a target.
    if (m_enabled && Weapon != null) {
      m_stateMachine = new Statemachine(gameObject, "EnemyAI");
      m_stateMachine.addState("findTarget", new UpperBodyFindTargetState("attackTarget", this));
      m_stateMachine.addState("attackTarget", new AttackTargetState("findTarget", "findTarget", this));
      m_stateMachine.addState("idle", new IdleState());
      CombatInstance.AIProcess.addStateMachine(m_stateMachine, "findTarget");
      combat.CombatDispatcher.instance.OnCombatComplete += onCombatComplete;
    }
  }

  protected override void OnDestroy() {
    disposeStateMachine();
    if (m_registered) {
      ObjectManager.instance.unregisterEnemyUnit(gameObject);
      m_registered = false;
    }
    base.OnDestroy();
  }

  public override UnitTemplate Template {
    get { return m_template; }
    set { m_template = value as EnemyTemplate; }
  }

  public override float TargetAquireRange {
    get { return Weapon != null ? Weapon.getMaxRange() : 0f; }
  }

  public override void SetEnabled(bool active) {
    base.SetEnabled(active);
    if (!active) {
      disposeStateMachine();
    }
  }

  /// <summary>
  /// Looks for the best player unit every NEW_TARGET_TIMEOUT seconds; int.MinValue from the
  /// search keeps the current target.
  /// </summary>
  public override void updateTarget(int ownerId, float time) {
    m_newTargetTimeout -= time;
    if (m_newTargetTimeout <= 0f && (Weapon == null || Weapon.canRetarget())) {
      m_newTargetTimeout = NEW_TARGET_TIMEOUT;
      if (canSwitchTargets()) {
        int newTarget = combat.CombatUtils.getTarget(ownerId, ObjectManager.instance.CopyPlayerUnits());
        if (newTarget != Int32.MinValue && Target != newTarget) {
          Target = newTarget;
        }
      }
    }
  }

  private void onCombatComplete() {
    if (m_stateMachine != null) {
      m_stateMachine.setState("idle");
    }
    if (Weapon != null) {
      Weapon.combatComplete();
    }
  }

  private void disposeStateMachine() {
    if (m_stateMachine != null) {
      combat.CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
      CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
      m_stateMachine = null;
    }
  }
}
