/*
 * Runs an artillery attack as a loop of child states. The unit turns to the target, checks line of
 * sight, then closes in either directly or along a path. It raises "artilleryEnableMarker", waits
 * PreShotTime and fires at a position, then raises "artilleryReleaseMarker". It waits for
 * "artilleryProjectileComplete" and PostShotTime before turning again.
 */
using Engine;
using combat;
using combat.projectile;

namespace units.states {
  public class ArtilleryAttackTargetState : AttackTargetState {
    public ArtilleryAttackTargetState( string success, string failure, UnitAI ai ) :
      base( success, failure, ai ) {


    }

    /// <summary>
    /// The loop only leaves through "exit", when RotateToTargetState fails; a failed direct impulse
    /// goes back to rotateToTarget.
    /// </summary>
    protected override string createStates( Statemachine stateMachine, UnitAI ai ) {
      WeaponTemplate template = ai.Weapon.Template;
      stateMachine.addState( "rotateToTarget", new RotateToTargetState( "hasLOS", "exit", ai ) );
      stateMachine.addState( "hasLOS", new HasLOSToTargetState( "impulseToTarget", "pathToTarget" ) );
      stateMachine.addState( "impulseToTarget", new ImpulseToTargetState( "enableMarker", "rotateToTarget" ) );
      stateMachine.addState( "pathToTarget", new ImpulsePathToTargetState( "enableMarker", Owner ) );

      stateMachine.addState( "enableMarker", new DispatchEventState( "preFireWait", "artilleryEnableMarker" ) );

      stateMachine.addState( "preFireWait", new WaitState( "fireWeapon", template.PreShotTime ) );

      stateMachine.addState( "fireWeapon", new FireWeaponAtPositionState( "weaponFired" ) );

      stateMachine.addState( "weaponFired", new DispatchEventState( "waitForWeapon", "artilleryReleaseMarker" ) );
      stateMachine.addState( "waitForWeapon", new WaitForEventState( "postFireWait", "artilleryProjectileComplete" ) );

      stateMachine.addState( "postFireWait", new WaitState( "rotateToTarget", template.PostShotTime ) );
      stateMachine.addState( "exit", new ExitState() );

      return "rotateToTarget";
    }

    /// <summary>
    /// True stops AttackTargetState.update from ending the attack when the target's store no longer
    /// exists.
    /// </summary>
    protected override bool AllowDeadTargets {
      get { return true; }
    }
  }
}
