using System.Collections.Generic;
using Engine;
using units.states;

/// <summary>
/// A structure that passes on the beams that hit it: Beams holds the ids of the beam sources
/// whose beam is on it now (StateDispatcher.OnBeamEnable). It looks for a player unit only
/// while a beam reaches it (FindBeamTargetState walks the chain of reflectors back to the
/// sources and tells them of the target), then turns to the target and fires.
/// </summary>
public class BeamReflectorAI : TurretAI {
  private List<int> m_beams = new List<int>();

  public BeamReflectorAI() {
    StateDispatcher.instance.OnBeamEnable += onBeamEnable;
  }

  public List<int> Beams {
    get { return m_beams; }
  }

  protected override void createStates(Statemachine stateMachine) {
    stateMachine.addState("findTarget", new FindBeamTargetState("rotateToTarget"));
    stateMachine.addState("rotateToTarget", new RotateToTargetState("attackTarget", "findTarget", this));
    stateMachine.addState("attackTarget", new StaticAimAtTargetState("findTarget", "findTarget", this));
  }

  protected override void OnDestroy() {
    StateDispatcher.instance.OnBeamEnable -= onBeamEnable;
    base.OnDestroy();
  }

  private void onBeamEnable(int id, int source, object data) {
    if (id != OwnerId) {
      return;
    }
    lock (m_beams) {
      if ((data as combat.Beam.EnableInfo).Enabled) {
        if (!m_beams.Contains(source)) {
          m_beams.Add(source);
        }
      } else {
        m_beams.Remove(source);
      }
    }
  }
}
