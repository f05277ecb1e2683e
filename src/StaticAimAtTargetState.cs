using Engine;
using units.states;

/// <summary>
/// A turret's attack: it aims and fires as AimAtTargetState does and lets the turret pick a
/// better target now and then (TurretAI.updateTarget) while it shoots. Failure once the target
/// is gone or out of range, so the turret scans again.
/// </summary>
public class StaticAimAtTargetState : AimAtTargetState {
  private TurretAI m_ai;
  private int m_id;

  public StaticAimAtTargetState(string success, string failure, TurretAI ai) : base(success, failure, ai) {
    m_ai = ai;
  }

  public override State.EResult enter(object data) {
    m_id = Owner.GetInstanceID();
    return base.enter(data);
  }

  public override State.EResult update(float time) {
    m_ai.updateTarget(m_id, time);
    return base.update(time);
  }
}
