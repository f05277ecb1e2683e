/*
 * Fires the owner's weapon at unitAi.Position on each update until shoot returns ShotResult.Shot.
 * A missing store or any other result keeps the state running.
 */
using Engine;

namespace units.states {
  public class FireWeaponAtPositionState : State {
    public FireWeaponAtPositionState( string success ) :
    base( success, string.Empty ) {


    }

    public override State.EResult update( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( Owner.GetInstanceID() );
      if ( store == null ) {
        return EResult.EContinue;
      }

      if ( store.unitAi.Weapon.shoot( store.unitAi.Position ) == combat.Weapon.ShotResult.Shot ) {
        return EResult.ESuccess;
      }

      return EResult.EContinue;
    }
  }
}
