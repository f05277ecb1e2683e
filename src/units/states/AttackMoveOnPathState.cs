/*
 * Moves a unit along a path through ImpulseOnPathState while a nested state machine finds a target
 * and aims at it. The nested machine is rebuilt on each enter and stepped before the path movement
 * in every update. Exit disposes it.
 */
using Engine;
using UnityEngine;
using utils;
using combat.projectile;

namespace units.states {
  /// <summary>
  /// go on attack move order along a path
  /// </summary>
  public class AttackMoveOnPathState : ImpulseOnPathState {
    private Statemachine m_stateMachine;
    private UnitAI m_ai;

    public AttackMoveOnPathState( string success, string failure, GameObject owner, UnitAI ai )
      : base( success, failure, owner ) {
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      m_stateMachine = new Statemachine( Owner, GetType().ToString() );
      // Both outcomes of AimAtTargetState lead back to getTarget, so the search repeats as long as
      // the path state runs.
      m_stateMachine.addState( "getTarget", getFindTargetState( "attackTarget" ) );
      m_stateMachine.addState( "attackTarget", new AimAtTargetState( "getTarget", "getTarget", m_ai ) );

      m_stateMachine.init( "getTarget" );

      return base.enter( data );
    }

    public override State.EResult update( float time ) {

      m_stateMachine.update( time );

      return base.update( time );
    }

    /// <summary>
    /// Hook for subclasses; the default searches enemy units.
    /// </summary>
    protected virtual Engine.State getFindTargetState( string success ) {
      return new FindEnemyTargetState( success );
    }

    public override void exit( Statemachine.EExitState exitState ) {
      m_stateMachine.dispose();
      m_stateMachine = null;

      base.exit( exitState );
    }
  }
}
