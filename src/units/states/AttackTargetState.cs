/*
 * Runs an attack through a child state machine that this state owns. Enter builds the machine from
 * createStates. Update refreshes the unit's target and steps the machine. Exit clears the target
 * and disposes the machine. Subclasses reshape the attack by overriding createStates,
 * getAimAtTargetState and AllowDeadTargets.
 */
using combat;
using Engine;
using UnityEngine;
using utils;

namespace units.states {
  /// <summary>
  /// unit ai aggregate state. 
  /// updates target, aims weapon at target, shoots weapon at target, checks to see if should return to idle state
  /// </summary>
  public class AttackTargetState : State {
    private UnitAI m_ai;
    private Statemachine m_stateMachine;
    /// <summary>
    /// The owner's instance ID, set in enter and used on every update to look up the owner's store.
    /// </summary>
    private int m_id;

    protected int Id {
      get { return m_id; }
    }

    public AttackTargetState( string success, string failure, UnitAI ai ) :
      base( success, failure ) {
      m_ai = ai;
    }

    /// <summary>
    /// The result of base.enter is dropped; the caller sees the result of the child machine's init.
    /// </summary>
    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = Owner.GetInstanceID();
      m_stateMachine = new Statemachine( Owner, GetType().ToString() );
      string start = createStates( m_stateMachine, m_ai );
      return m_stateMachine.init( start );
    }

    public override void exit( Statemachine.EExitState exitState ) {
      // int.MinValue serves as the no-target value here and in FindPlayerTargetState.
      clearTarget();

      m_stateMachine.dispose();
      m_stateMachine = null;

      base.exit( exitState );
    }

    protected virtual void clearTarget() {
      m_ai.Target = int.MinValue;
    }

    /// <summary>
    /// If the owner's store is missing, the state keeps returning EContinue. If the target's store
    /// is missing and dead targets are not allowed, it succeeds. Otherwise the target is updated
    /// and the child machine steps. Any child result other than EContinue, failure included, is
    /// reported as ESuccess.
    /// </summary>
    public override State.EResult update( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store != null ) {
        if ( ObjectManager.instance.getStore(store.unitAi.Target) == null && !AllowDeadTargets ) {
          return EResult.ESuccess;
        }

        store.unitAi.updateTarget( m_id, time );

        if ( m_stateMachine == null ) {
          Logger.Crash( "null statemachine in attacktargetstate" );
          return EResult.EContinue;
        }

        EResult result = m_stateMachine.update( time );
        if ( result != EResult.EContinue ) {
          return EResult.ESuccess;
        }
      }

      return EResult.EContinue;
    }

    protected virtual bool AllowDeadTargets {
      get { return false; }
    }

    protected virtual string createStates( Statemachine stateMachine, UnitAI ai ) {

      stateMachine.addState( "rotateToTarget", new RotateToTargetState( "hasLOS", "rotateToTarget", ai ) );
      stateMachine.addState( "hasLOS", new HasLOSToTargetState( "impulseToTarget", "pathToTarget" ) );
      stateMachine.addState( "impulseToTarget", new ImpulseToTargetState( "aimAtTarget", "rotateToTarget" ) );

      stateMachine.addState( "pathToTarget", new ImpulsePathToTargetState( "aimAtTarget", Owner ) );

      // aimAtTarget gets a null success name; its failure goes back to rotateToTarget.
      stateMachine.addState( "aimAtTarget", getAimAtTargetState( null, "rotateToTarget", ai ) );

      return "rotateToTarget";
    }

    protected virtual State getAimAtTargetState( string success, string failure, UnitAI ai ) {
      return new AimAtTargetState( success, failure, ai );
    }
  }
}
