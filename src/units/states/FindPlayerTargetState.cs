/*
 * Searches player units for a target. Enter resets the owner's target to int.MinValue before the
 * base enter runs, and CopyUnits supplies the player unit list from ObjectManager.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

namespace units.states {
  public class FindPlayerTargetState : FindTargetState
  {
    public FindPlayerTargetState( string success ) :
      base( success )
    {
    }

    public override State.EResult enter( object data ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( Owner.GetInstanceID() );
      if ( store != null ) {
        store.unitAi.Target = int.MinValue;
      }

      return base.enter( data );
    }

    protected override List< UnityEngine.GameObject > CopyUnits {
      get { return ObjectManager.instance.CopyPlayerUnits(); }
    }
  }
}
