using System;
using combat;
using Engine;

/// <summary>
/// A turret's search: every update it looks among the player's units for the nearest one in its
/// weapon's range that it may shoot at (CombatUtils.getTarget), and succeeds once it has one as
/// its target. Without a target it keeps scanning.
/// </summary>
public class ScanState : State {
  private TurretAI m_ai;
  private int m_id;

  public ScanState(string success, string failure, TurretAI ai) : base(success, failure) {
    m_ai = ai;
  }

  public override State.EResult enter(object data) {
    base.enter(data);
    m_id = Owner.GetInstanceID();
    m_ai.Target = Int32.MinValue;
    return scan();
  }

  public override State.EResult update(float time) {
    return scan();
  }

  private State.EResult scan() {
    int target = CombatUtils.getTarget(m_id, ObjectManager.instance.CopyPlayerUnits());
    if (target == Int32.MinValue) {
      return EResult.EContinue;
    }
    m_ai.Target = target;
    return EResult.ESuccess;
  }
}
