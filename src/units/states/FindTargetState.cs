using System.Collections.Generic;
using combat;
using Engine;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// Looks, on entry and on every update, for the best target among the units that CopyUnits
  /// gives (CombatUtils.getTarget: in the AI's acquire range, valid for its weapon) and succeeds
  /// once targetFound takes it. Without a target it keeps looking.
  /// </summary>
  public abstract class FindTargetState : State {
    private int m_id;

    public FindTargetState( string success )
      : base( success, null ) {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      return find();
    }

    public override State.EResult update( float time ) {
      return find();
    }

    private State.EResult find() {
      int target = CombatUtils.getTarget( m_id, CopyUnits );
      if ( target != int.MinValue && targetFound( target ) ) {
        return EResult.ESuccess;
      }
      return EResult.EContinue;
    }

    /// <summary>
    /// Makes the unit's AI aim at the target; true when the state may go on to attack it.
    /// </summary>
    protected virtual bool targetFound( int target ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return false;
      }
      store.unitAi.Target = target;
      return true;
    }

    /// <summary>
    /// The units to search: a copy, so the lists may change while the AI thread walks it.
    /// </summary>
    protected abstract List<GameObject> CopyUnits { get; }
  }
}
