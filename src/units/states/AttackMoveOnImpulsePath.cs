/*
 * Attack-move along a path whose target search is FindPlayerTargetState, so the targets come from
 * player units.
 */
using UnityEngine;

namespace units.states {
  public class AttackMoveOnImpulsePath : AttackMoveOnPathState {
    public AttackMoveOnImpulsePath( string success, string failure, GameObject owner, UnitAI ai )
      : base( success, failure, owner, ai ) {
    }

    protected override Engine.State getFindTargetState( string success ) {
      return new FindPlayerTargetState( success );
    }
  }
}
