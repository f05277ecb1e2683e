/*
 * On enter, sets the owner's displayed number to the upgrade level of m_objectTemplate, then runs
 * the base upgrade enter.
 */
using Engine;
using settings;
using units.states;
using UnityEngine;
using utils;

namespace units.states.structure {
  public class EnemyHangarUpgradeState : EnemyUpgradeState {
    public EnemyHangarUpgradeState() {
    }

    public override State.EResult enter( object data ) {
      int level = UpgradeMatrix.getLevel( m_objectTemplate.Id );
      UnityUtils.setNumber( Owner, level);

      return base.enter( data );
    }
  }
}
