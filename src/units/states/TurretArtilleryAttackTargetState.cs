/*
 * Artillery attack for turrets that turn in place. It drops the line-of-sight and movement steps
 * of ArtilleryAttackTargetState. After the post-shot wait it checks range, and it starts another
 * shot only while the target stays in range.
 */
using Engine;
using units.states.structure;
using combat;
using combat.projectile;

namespace units.states {
  public class TurretArtilleryAttackTargetState : ArtilleryAttackTargetState {
    public TurretArtilleryAttackTargetState( string success, string failure, UnitAI ai ) :
      base( success, failure, ai ) {


    }

    protected override string createStates( Statemachine stateMachine, UnitAI ai ) {
      WeaponTemplate template = ai.Weapon.Template;
      // A failed rotation ends the attack through "exit".
      stateMachine.addState( "rotateToTarget", new RotateToTargetState( "enableMarker", "exit", ai ) );

      stateMachine.addState( "enableMarker", new DispatchEventState( "preFireWait", "artilleryEnableMarker" ) );

      stateMachine.addState( "preFireWait", new WaitState( "fireWeapon", template.PreShotTime ) );

      stateMachine.addState( "fireWeapon", new FireWeaponAtPositionState( "weaponFired" ) );

      stateMachine.addState( "weaponFired", new DispatchEventState( "waitForWeapon", "artilleryReleaseMarker" ) );
      stateMachine.addState( "waitForWeapon", new WaitForEventState( "postFireWait", "artilleryProjectileComplete" ) );

      stateMachine.addState( "postFireWait", new WaitState( "inRange", template.PostShotTime ) );
      // In range loops back to rotateToTarget; out of range, or no target store, goes to exit.
      stateMachine.addState( "inRange", new TargetInRangeState( "rotateToTarget", "exit" ) );

      stateMachine.addState( "exit", new ExitState() );

      return "rotateToTarget";
    }
  }
}
