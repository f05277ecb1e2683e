/*
 * Makes its range decision on enter. It succeeds when UnitAI.GetRange reports the current target
 * in range, and fails when the target is out of range or its store is missing.
 */
using combat;
using Engine;
using UnityEngine;
using utils;

namespace units.states {
  public class TargetInRangeState : State {
    public TargetInRangeState( string success, string failure )
      :
      base( success, failure ) {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );

      ObjectManager.Store ownerStore = ObjectManager.instance.getStore( Owner.GetInstanceID() );
      if ( ownerStore != null ) {
        ObjectManager.Store targetStore = ObjectManager.instance.getStore( ownerStore.unitAi.Target );
        if ( targetStore != null ) {
          Vector3 hitPoint = Vector3.zero;
          if ( ownerStore.unitAi.GetRange( ownerStore, targetStore, ref hitPoint ) == UnitAI.ERange.EInRange ) {
            return EResult.ESuccess;
          }
        }

        return EResult.EFailure;
      }

      // When the owner has no store, enter returns EContinue without a verdict.
      return State.EResult.EContinue;
    }
  }
}
