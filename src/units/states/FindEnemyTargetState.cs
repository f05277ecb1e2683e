using Engine;
using System.Collections.Generic;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// Finds a target among the enemy units, for the player's units.
  /// </summary>
  public class FindEnemyTargetState : FindTargetState {
    public FindEnemyTargetState( string success )
      : base( success ) {
    }

    protected override List<GameObject> CopyUnits {
      get { return ObjectManager.instance.CopyEnemyUnits(); }
    }
  }
}
