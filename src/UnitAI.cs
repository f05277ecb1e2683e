/*
 * Base AI component for combat units and structures. It holds the target id, position, health,
 * weapon and ability cooldown, and offers mostly no-op virtual hooks for subclasses to override.
 * Each frame, Update advances the ability timer, then the weapon, then the position hook. Target
 * validation checks the target's own validity and disable-beam eligibility, and for templates
 * needing line of sight it also checks facing, decoy locking and a pathing line-of-sight test.
 * Range checks compare the flat edge-to-edge distance against the weapon's minimum and maximum
 * range and produce a destination.
 */
using System;
using UnityEngine;

public class UnitAI : MonoBehaviour {
  public enum ERange {
    ETooClose,
    EInRange,
    EOutOfRange
  }
  public delegate void OnValueUpdate(float percent);

  /// <summary>
  /// These values are passed to setAbilityState, which does nothing here; subclasses give them
  /// meaning.
  /// </summary>
  private const int ABILITY_STATE_ENABLED = 1;
  private const int ABILITY_STATE_DISABLED = 2;
  /// <summary>
  /// A cooldown set to exactly this value is watched by updateAbilityTimer and force-cleared once
  /// the elapsed time passes the configured bail limit.
  /// </summary>
  private const float INFINITE_COOLDOWN = 10000f;

  /// <summary>
  /// Cleared by disable and by SetEnabled(false); TurretAI reads it in Start to decide whether to
  /// build its state machine.
  /// </summary>
  protected bool m_enabled = true;

  private combat.Weapon m_weapon;
  private Vector3       m_position = Vector3.zero;
  /// <summary>
  /// Int32.MinValue means no target, and canSwitchTargets and validateTarget both test for it.
  /// </summary>
  private int           m_target = Int32.MinValue;
  private units.Behavior m_behavior;

  public Vector3 Bounds = Vector3.one;
  public Vector3 BoundsCenter = Vector3.zero;

  private float   m_abilityCooldown;
  private float   m_abilityTimeout;
  private float   m_currentHealth;
  private int     m_ownerId;

  public bool Large = false;

  public UnitAI() {
  }


  protected virtual void Start() {
    // The instance id becomes the owner id used for OnRestore, line-of-sight, zone and
    // clear-position queries.
    m_ownerId = gameObject.GetInstanceID();
    useGUILayout = false;
    setAbilityState (ABILITY_STATE_ENABLED, true);
  }

  protected virtual void OnDestroy() {
    if (m_weapon != null) {
      m_weapon.dispose();
      m_weapon = null;
    }
  }

  public virtual void SetTemplateData(String templateName, settings.ObjectTemplate template) {
    // overridden in unit specific AI (e.g. TurretAI)
  }

  public virtual bool preventsDefeat() {
    return true;
  }

  public virtual bool isSpecialDeath() {
    return false;
  }

  public virtual bool isDecoy() {
    return false;
  }

  public void disable() {
    // Unity's enabled flag stops Update from running, while m_enabled is what subclasses check.
    enabled = false;
    m_enabled = false;
  }
  public virtual void capture(bool captured) {
  }

  public virtual void SetEnabled(bool active) {
    m_enabled = active;
  }

  public virtual void setDisabled(bool disable) {
    // must override in subclass
  }

  protected void enterDisabledState(Engine.Statemachine stateMachine, bool disable) {
    // When disabling, the current state is passed along with the switch to disabled. Re-enabling
    // leaves the machine alone and instead raises OnRestore, but only if it has listeners.
    if (disable) {
      stateMachine.setState ("disabled", stateMachine.CurrentState);
    } else if (units.states.StateDispatcher.instance.OnRestore != null) {
      units.states.StateDispatcher.instance.OnRestore(m_ownerId, this);
    }
  }

  public virtual void StartedUseOfAbility(int ownerId, bool radialTween)
  {
  }

  public virtual void CanceledUseOfAbility(int ownerId)
  {
  }

  public virtual void FinishedUseOfAbility(int ownerId)
  {
  }

  public virtual void Killed() {
    Engine.ObjectManager.instance.destroy(gameObject, false);
  }

  protected virtual void Update() {
    float time = Time.deltaTime;

    updateAbilityTimer(time);
    if (m_weapon != null) {
      m_weapon.update(time);
    }
    updatePosition(time);
  }
  /// <summary>
  /// Runs only while a countdown is pending, that is while the timeout is above zero.
  /// </summary>
  protected virtual void updateAbilityTimer(float time) {
    if (m_abilityTimeout > 0f) {
      if (m_abilityCooldown == INFINITE_COOLDOWN) {
        // Example: with AbilityCooldown set to 10000 and a bail limit of 30, once the timeout
        // falls below 9970 the ability is forced ready through AbilityCooldown = 0 and the percent
        // is set to 0.
        if ((m_abilityCooldown - m_abilityTimeout) > settings.ClientSettings.AbilityCooldownBail) {
          Logger.Crash("updateAbilityTimer resetting AbilityCooldown uid=" + net.CYTATEC.instance.getUserId());
          AbilityCooldown = 0f;
          showAbilityReady();
          setAbilityState (ABILITY_STATE_DISABLED, false);
          setAbilityPercent (0f);
          return;
        }
      }
      // Example: with cooldown 5 and timeout 1.2, a 0.2 s frame leaves 1.0 and reports a percent
      // of 0.2. At zero or below, the timeout is clamped to 0, the ready hook fires and the
      // percent reported is 0.
      m_abilityTimeout -= time;
      if (m_abilityTimeout <= 0f) {
        m_abilityTimeout = 0f;
        showAbilityReady();
        setAbilityState (ABILITY_STATE_DISABLED, false);
      }
      setAbilityPercent (m_abilityTimeout/m_abilityCooldown);
    }
  }
  protected virtual void setAbilityPercent(float percent) {
  }
  protected virtual void showAbilityReady() {
  }

  public virtual int incStuckFrames() {
    return 0;
  }

  public virtual bool decStuckFrames() {
    return false;
  }

  public virtual bool attacker() {
    return false;
  }

  public int Target {
    get { return m_target; }
    set { m_target = value; }
  }

  public Vector3 Position {
    get { return m_position; }
    set { m_position = value; }
  }

  public virtual Vector3 Destination {
    get { return Vector3.zero; }
    set { }
  }
  public virtual int IgnoreCollision {
    get { return 0; }
    set { }
  }

  public float CurrentHealth {
    get { return m_currentHealth; }
    set { m_currentHealth = value; }
  }

  public virtual void addSpeedModifier(units.ISpeedModifier modifier, bool add = true) {
  }

  public virtual float SpeedModifier {
    get { return 1f; }
  }
  public virtual bool MoveEvent {
    get { return false; }
  }
  public virtual Transform SourceTransform {
    get { return gameObject.transform; }
  }

  public virtual Transform ElevationTransform {
    get { return null; }
  }

  public virtual Vector3 getBonePosition() {
    return Vector3.zero;
  }

  public virtual void startBehavior(Vector3 pos) {
  }

  public virtual Transform getBoneTransform() {
    return null;
  }

  public virtual void incCurrentSpecialAbilityBoneIndex() {
  }

  public virtual settings.UnitTemplate Template {
    get {
      return null;
    }
    set { }
  }

  public virtual float TargetAquireRange {
    get { return Single.MaxValue; }
  }

  public virtual Vector3 TargetAquirePosition(Engine.ObjectManager.Store ownerStore, ref bool different) {
    return ownerStore.position;
  }

  public virtual string SpecialAbilityTemplate {
    get { return null; }
  }

  public virtual float AimingOffset {
    get { return 0f; }
  }

  public combat.Weapon Weapon {
    get { return m_weapon; }
    set { m_weapon = value; }
  }

  public float AbilityCooldown {
	// Setting a cooldown restarts the countdown from full. A value of 0 makes the ability ready at
	// once, and a positive value adds the disabled ability state.
	set {
      m_abilityCooldown = value;
      m_abilityTimeout = value;
      setAbilityState (ABILITY_STATE_DISABLED, value > 0);
    }
  }

  public virtual bool AbilityReady() {
    // Uses a tolerance because the timer is a float; updateAbilityTimer clamps it to exactly 0
    // when it runs out.
    return (Math.Abs(m_abilityTimeout) < 0.0001f);
  }

  public virtual bool ValidTargetForDisable(int attackerId) {
    return false;
  }

  public virtual void EMP(int attackerId) {
    // ignore
  }

  public virtual bool UseAngleForTargeting {
    get { return false; }
  }

  public virtual int PathingPriority
  {
    get { return 0; }
  }

  public virtual void allowDisable(bool allow) {}
  public virtual void allowSpawnTrigger(bool allow) {}
  public virtual bool triggersSpawn() { return true; }

  public virtual float damageMultiplier(string attacker) {
    return 1f;
  }

  virtual public combat.CombatUtils.ValidateResult validateTarget(Vector3 p0, int targetId,
    Engine.ObjectManager.Store ownerStore, 
    Engine.ObjectManager.Store targetStore, combat.CombatUtils.ValidateType validateType) {

    // The checks run in order and the first failure wins: the target's own isValidTarget, then
    // disable-beam eligibility, then the line-of-sight rules, which apply only when the template
    // needs them.
    if (!targetStore.unitAi.isValidTarget()) {
      return combat.CombatUtils.ValidateResult.Failure;
    }

    if (Weapon.Template.Type == "DisableBeam" && !targetStore.unitAi.ValidTargetForDisable(m_ownerId)) {
      return combat.CombatUtils.ValidateResult.Failure;
    }

    if (Template.NeedsLOS) {
      // A unit that cannot rotate succeeds at once if its weapon already has a target. Otherwise
      // the target must be inside the weapon's angle before the line-of-sight test runs.
      if (ownerStore.locomotor.RotateSpeed == 0f) {
        if (Weapon.getTarget() != 0) {
          return combat.CombatUtils.ValidateResult.Success;
        } else if (!Weapon.inAngle(ownerStore, targetStore)) {
          return combat.CombatUtils.ValidateResult.Failure;
        }
      } else if (validateType == combat.CombatUtils.ValidateType.NewTarget && targetId != Target && 
		Target != Int32.MinValue && Target != 0 && 
		!Engine.ObjectManager.instance.destroyed(Target) && targetStore.unitAi.isDecoy()) {
        return combat.CombatUtils.ValidateResult.Failure;
      }

      Vector3 targetPos = targetStore.position;

      // Line of sight is tested on the ground plane, using only x and z.
      Vector2 pos1 = new Vector2(p0.x, p0.z);
      Vector2 pos2 = new Vector2(targetPos.x, targetPos.z);
      if (!pathing.PathManager.Instance.LOS(pos1, pos2, m_ownerId, targetId, false, true, Large)) {
        return getBlockedLOSResult(pos1, pos2, targetStore, validateType);
      }
    }
    return combat.CombatUtils.ValidateResult.Success;
  }

  protected virtual bool isValidTarget() {
    return true;
  }

  protected virtual combat.CombatUtils.ValidateResult getBlockedLOSResult(Vector2 pos1, Vector2 pos2,
    Engine.ObjectManager.Store targetStore,
    combat.CombatUtils.ValidateType validateType) {
    // Only a search for a new target can be rescued: if a pathing zone link joins the two points,
    // the result is Acceptable instead of Success. Rechecks of an existing target fail outright.
    if (validateType == combat.CombatUtils.ValidateType.NewTarget) {
      Vector2 intersection = Vector2.zero;
      if (pathing.PathManager.Instance.validZoneLink(pos1, pos2, ref intersection, false, attacker(), Large)) {
        return combat.CombatUtils.ValidateResult.Acceptable;
      } else {
        return combat.CombatUtils.ValidateResult.Failure;
      }
    } else {
      return combat.CombatUtils.ValidateResult.Failure;
    }
  }

  public virtual void logDamage(float amount, int sourceId, string sourceName) {
  }

  public virtual units.Behavior Behavior {
    get { return m_behavior; }
    set { m_behavior = value; }
  }

  protected virtual Vector3 TargetOffset {
    get { return Vector3.zero; }
    set { }
  }

  protected virtual void updatePosition(float time) {
  }
  
  public ERange GetRange(Engine.ObjectManager.Store ownerStore, Engine.ObjectManager.Store targetStore, ref Vector3 destination) {
    return GetRange(ownerStore.position, targetStore.position, ownerStore.radius+targetStore.radius, ref destination);
  }

  /// <summary>
  /// Distance is measured flat, ignoring y, between the two edges and clamped at 0. Example:
  /// centres 10 apart with radii summing to 3 give 7; with a maximum range of 8 and a minimum of 2,
  /// that is EInRange and the destination is the target itself.
  /// </summary>
  protected virtual ERange GetRange(Vector3 pos, Vector3 target, float combinedRadii, ref Vector3 destination) {
    Vector3 delta = target;
    delta -= pos;
    delta.y = 0;
    float dist = delta.magnitude;
    float effectiveRange = dist;
    effectiveRange -= combinedRadii;
    effectiveRange = Mathf.Max(effectiveRange, 0f);
    if (effectiveRange <= m_weapon.getMaxRange()) {
      if (effectiveRange < m_weapon.Template.MinRange) {
		// Too close: the destination is placed on the unit's side of the target, at minimum range
		// plus the combined radii from the target's centre, then checked by pathing. Example: a
		// minimum of 2 and radii of 3 put it 5 units out. If the centres coincide, the normalised
		// direction is zero and the destination is the target.
		delta.Normalize();
        delta *= -(m_weapon.Template.MinRange+combinedRadii);
        destination = target;
        destination = destination + delta;
        destination = pathing.PathManager.Instance.validate(destination);
        return ERange.ETooClose;
      }
      destination = target;
      // Being in range clears any offset a subclass set for approaching from out of range.
      TargetOffset = Vector3.zero;
      return ERange.EInRange;
    }
    destination = getOutOfRangePos(target, combinedRadii);

    return ERange.EOutOfRange;
  }

  protected virtual Vector3 getOutOfRangePos(Vector3 targetPos, float combinedRadii) {
    // Heads for a clear grid position near the target, shifted by TargetOffset; combinedRadii is
    // not used here.
    Vector3 dest = targetPos;
    dest += TargetOffset;
    dest = world.WorldGrid.instance.getClearPos(dest, m_ownerId, 0, false, attacker(), Large, null);

    return dest;
  }

  public virtual void updateTarget(int ownerId, float time) {
  }

  public virtual void setAbilityState(int status, bool add) {
  }

  protected bool canSwitchTargets() {
    // if our target is a decoy then we can't switch at all
    if (Target != Int32.MinValue) {
      // A target id with no store counts as switchable.
      Engine.ObjectManager.Store targetStore = Engine.ObjectManager.instance.getStore(Target);
      if (targetStore != null && targetStore.unitAi.isDecoy()) {
        return false;
      }
    }
    return true;
  }

  protected int OwnerId {
    get { return m_ownerId; }
  }
}
