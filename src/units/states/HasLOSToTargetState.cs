using Engine;
using UnityEngine;
using PathManager = pathing.PathManager;

namespace units.states {
  /// <summary>
  /// Checks, on entry, whether the unit sees its target on the ground plane: success when it
  /// does (it can walk straight at it), failure when the way is blocked (it needs a path) or the
  /// target is gone.
  /// </summary>
  public class HasLOSToTargetState : State {
    public HasLOSToTargetState( string success, string failure )
      : base( success, failure ) {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      return check();
    }

    public override State.EResult update( float time ) {
      return check();
    }

    private State.EResult check() {
      int id = Owner.GetInstanceID();
      ObjectManager.Store store = ObjectManager.instance.getStore( id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      int target = store.unitAi.Target;
      ObjectManager.Store targetStore = ObjectManager.instance.getStore( target );
      if ( targetStore == null ) {
        return EResult.EFailure;
      }
      return hasLOS( id, store, target, targetStore ) ? EResult.ESuccess : EResult.EFailure;
    }

    public static bool hasLOS( int id, ObjectManager.Store store, int target, ObjectManager.Store targetStore ) {
      Vector2 from = new Vector2( store.position.x, store.position.z );
      Vector2 to = new Vector2( targetStore.position.x, targetStore.position.z );
      return PathManager.Instance.LOS( from, to, id, target, false, !store.unitAi.attacker(), store.unitAi.Large );
    }
  }
}
