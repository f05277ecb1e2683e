using Engine;
using UnityEngine;
using utils;
using combat.projectile;

namespace units.states {
  /// <summary>
  /// attack target state for static defenses
  /// </summary>
  public class StaticAttackTargetState : AttackTargetState {
    private int m_id;

    public StaticAttackTargetState( string success, string failure, UnitAI ai ) :
      base( success, failure, ai ) {
    }

    public override State.EResult enter( object data ) {
      // Set before base.enter, so exit sends the inactive flag to the same id.
      m_id = Owner.GetInstanceID();

      // Active is raised here and lowered in exit. The call is skipped when no handler is
      // attached.
      if ( BipedController.OnBipedState != null ) {
        BipedController.OnBipedState( m_id, BipedController.EState.Active, true );
      }

      return base.enter( data );
    }

    public override void exit( Statemachine.EExitState exitState ) {
      if ( BipedController.OnBipedState != null ) {
        BipedController.OnBipedState( m_id, BipedController.EState.Active, false );
      }

      base.exit( exitState );
    }

    protected override string createStates( Statemachine stateMachine, UnitAI ai ) {
      // this is mostly the same as unitaistate, except will allow the unit to rotate instead of move into range.
      stateMachine.addState( "rotateToTarget", new RotateToTargetState( "attackTarget", "exit", ai ) );
      // After aiming, control goes back to rotate, so the turret keeps tracking a moving target.
      // There is no pathing step.
      stateMachine.addState( "attackTarget", new AimAtTargetState( "rotateToTarget", "exit", ai ) );

      // Reaching exit ends the child machine, and the outer state then returns success.
      stateMachine.addState( "exit", new ExitState() );

      return "rotateToTarget";
    }
  }
}
