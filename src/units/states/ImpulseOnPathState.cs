using UnityEngine;

namespace units.states {
  /// <summary>
  /// A move order along a path: the unit walks the path to its AI's Destination as
  /// MoveOnPathState does, and the states built around it (AttackMoveOnPathState) fight on the
  /// way.
  /// </summary>
  public class ImpulseOnPathState : MoveOnPathState {
    public ImpulseOnPathState( string success, string failure, GameObject owner )
      : base( success, failure, owner ) {
    }
  }
}
