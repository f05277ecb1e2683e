/*
 * Death state. On enter it puts the owner in "Destroyed" mode, turns off its collisions, runs
 * collapse and sends SetEnabled false, then returns EContinue.
 */
using Engine;
using UnityEngine;
using utils;

namespace units.states {
  /// <summary>
  /// unit death state
  /// </summary>
  public class DieState : IdleState {
    public DieState() {
    }

    public override State.EResult enter( object data ) {
      base.enter( data );

      UnityUtils.setMode( Owner, "Destroyed" );

      utils.UnityUtils.disableCollisions( Owner );

      collapse();

      // DontRequireReceiver keeps SendMessage from logging an error when no component handles
      // SetEnabled.
      Owner.SendMessage( "SetEnabled", false, SendMessageOptions.DontRequireReceiver );

      return EResult.EContinue;
    }

    /// <summary>
    /// Overridable; by default it registers the owner with StructureCollapseManager.
    /// </summary>
    protected virtual void collapse() {
      combat.StructureCollapseManager.Instance.addCollapse( Owner );
    }
  }
}
