/*
 * Drives a stationary turret. On Start it finds the rotating bone, builds a state machine of scan,
 * rotate and attack states, and registers that machine with the shared AI process. An upgrade
 * notice that arrives before Start is stored and becomes the machine's first state. Retargeting
 * runs on a two-second countdown, and only for weapons that are neither disable beams nor arcing.
 * A blocked line of sight always rejects a target, and teardown removes the machine and unhooks
 * the dispatcher events.
 */
using UnityEngine;
using System;
using settings;
using utils;
using combat;
using units.states;
using Engine;

public class TurretAI : EnemyStructureAI {
  private const string UPGRADING_STATE = "upgrading";
  private const float NEW_TARGET_TIMEOUT = 2.0f;

  private Statemachine m_stateMachine;
  private Transform m_turret;
  private string m_initialState;
  private float m_newTargetTimeout = NEW_TARGET_TIMEOUT;

  public TurretAI() {
    combat.CombatDispatcher.instance.OnStructureModifier += onStructureModifier;
  }

  /// <summary>
  /// Tries four bone names in a fixed order and returns the first one found, or null when none
  /// exists; Start treats null as a crash.
  /// </summary>
  public static Transform getTurretBone(GameObject obj) {
    Transform bone = UnityUtils.getTransform(obj, "Bone_Turret_Body");
    if (bone == null) {
      bone = UnityUtils.getTransform(obj, "TURRET");
    }
    if (bone == null) {
      bone = UnityUtils.getTransform(obj, "Bone_Turret");
    }
    if (bone == null) {
      bone = UnityUtils.getTransform(obj, "ROTATION");
    }
    return bone;
  }

  public static Transform getElevationBone(GameObject obj) {
    return UnityUtils.getTransform(obj, "ELEVATION");
  }

  protected override void Start() {
    base.Start();

    // A disabled structure builds and registers no state machine, so m_stateMachine stays null.
    if (m_enabled) {
      m_turret = getTurretBone(gameObject);
      if (m_turret == null) {
        Logger.Crash("unable to find turret transform");
      }
      combat.CombatDispatcher.instance.OnCombatComplete += onCombatComplete;

      m_stateMachine = new Statemachine(gameObject, "TurretAI");

      // Subclass states are added first; the disabled and upgrading states are then added for
      // every turret.
      createStates(m_stateMachine);
      m_stateMachine.addState("disabled", new DisabledState(OwnerId));
      m_stateMachine.addState(UPGRADING_STATE, new IdleState());

      // Only an upgrade notice received before Start sets m_initialState, so a turret upgrading at
      // spawn begins idle in the upgrading state instead of scanning.
      if (m_initialState != null) {
        CombatInstance.AIProcess.addStateMachine(m_stateMachine, m_initialState);
      } else {
        CombatInstance.AIProcess.addStateMachine(m_stateMachine, "findTarget");
      }
    }
  }

  public override void SetTemplateData(String templateName, ObjectTemplate template) {
    base.SetTemplateData(templateName, template);

    if (template.Weapon == null) {
      Logger.Crash("TurretAI missing weapon in object template");
    }
    // Weapon is null until this call, and TargetAquireRange and updateTarget both read it.
    Weapon = combat.Weapon.Create(gameObject, template.Weapon);
  }

  protected virtual void createStates(Statemachine stateMachine) {
    // The string arguments are names of states in this same machine, so renaming a state means
    // updating them here too.
    stateMachine.addState("findTarget", new ScanState("rotateToTarget", null, this));
    stateMachine.addState("rotateToTarget", new RotateToTargetState("attackTarget", "findTarget", this));
    stateMachine.addState("attackTarget", new StaticAimAtTargetState("findTarget", "findTarget", this));
  }

  public override void setDisabled(bool disable) {
    enterDisabledState(m_stateMachine, disable);
  }

  /// <summary>
  /// Before Start the request is only remembered; once the machine exists, it switches to the idle
  /// upgrading state at once.
  /// </summary>
  void OnEnemyStructureUpgrading() {
    if (m_stateMachine == null) {
      m_initialState = UPGRADING_STATE;
    } else {
      m_stateMachine.setState(UPGRADING_STATE);
    }
  }

  protected override void OnDestroy() {
    // The machine leaves the AI process before base.OnDestroy disposes the weapon.
    disposeStateMachine();
    combat.CombatDispatcher.instance.OnStructureModifier -= onStructureModifier;
    combat.CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
    base.OnDestroy();
  }

  public override Transform SourceTransform {
    get { return m_turret; }
  }

  public override float TargetAquireRange {
    get { return Weapon.getMaxRange(); }
  }

  /// <summary>
  /// Replaces the base zone-link check, so a blocked line of sight is always a failure and never
  /// Acceptable.
  /// </summary>
  protected override CombatUtils.ValidateResult getBlockedLOSResult(Vector2 pos1, Vector2 pos2, Engine.ObjectManager.Store targetStore, CombatUtils.ValidateType validateType) {
    return CombatUtils.ValidateResult.Failure;
  }

  /// <summary>
  /// Any change of enabled state drops the machine, and since only Start builds one, enabling again
  /// does not rebuild it here.
  /// </summary>
  public override void SetEnabled(bool enabled) {
    base.SetEnabled(enabled);
    disposeStateMachine();
  }

  public override void updateTarget(int ownerId, float time) {
    // Example: with 2.0 s left and 0.5 s frames, the fourth call reaches exactly 0 and the fifth
    // drops below zero. Only then, and only if the weapon allows retargeting, is the timer reset
    // and a new target sought.
    if (Weapon.Template.Type != "DisableBeam" && Weapon.Template.ArcTime == 0f) {
      m_newTargetTimeout -= time;
      if (m_newTargetTimeout < 0f && Weapon.canRetarget()) {
        m_newTargetTimeout = NEW_TARGET_TIMEOUT;
        if (canSwitchTargets()) {
          int newTarget = CombatUtils.getTarget(ownerId, Engine.ObjectManager.instance.CopyPlayerUnits());
          // Int32.MinValue means no target was found, so the current target is kept, as it also is
          // when the best target is the same one.
          if (newTarget != Int32.MinValue && Target != newTarget) {
            Target = newTarget;
          }
        }
      }
    }
  }

  private void disposeStateMachine() {
    if (m_stateMachine != null) {
      CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
      m_stateMachine = null;
    }
  }

  private void onCombatComplete() {
    // Weapon can be null if SetTemplateData never ran.
    if (Weapon != null) {
      Weapon.combatComplete();
    }
  }
}
