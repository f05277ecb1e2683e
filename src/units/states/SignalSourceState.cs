/*
 * Keeps a signal source state alive while beams bound to it stay enabled. Enter starts a one-unit
 * timer and subscribes to OnBeamEnable. An enable event for the owner resets the timer to 10, and
 * a disable event ends the state. Both the timeout and the disable return EFailure.
 */
using combat;
using Engine;
using UnityEngine;
using units.states.structure;

namespace units.states {
  public class SignalSourceState : State {
    private int m_ownerId;
    private float m_timeout;
    private bool m_complete;

    public SignalSourceState( string success, string failure, BeamReflectorAI ai ) :
      base( success, failure ) {
      m_ownerId = ai.gameObject.GetInstanceID();
    }

    public override State.EResult enter( object data ) {
      m_complete = false;
      // Counts down by each update's time; two updates of 0.5 reach 0 and end the state.
      m_timeout = 1;
      ObjectManager.Store store = ObjectManager.instance.getStore( m_ownerId );
      if ( store != null ) {
        // The subscription only happens when the owner has a store. Exit removes the handler
        // anyway, and removing a handler that was never added does nothing.
        StateDispatcher.instance.OnBeamEnable += onBeamEnable;
      }

      return base.enter( data );
    }

    public override void exit( Statemachine.EExitState exitState ) {
      StateDispatcher.instance.OnBeamEnable -= onBeamEnable;

      base.exit( exitState );
    }

    public override State.EResult update( float time ) {
      // fail safe to make sure we eventually exit
      m_timeout -= time;
      if ( m_timeout <= 0 ) {
        return EResult.EFailure;
      }

      if ( m_complete ) {
        return EResult.EFailure;
      }

      return EResult.EContinue;
    }

    /// <summary>
    /// Events for other owner ids are ignored.
    /// </summary>
    private void onBeamEnable( int id, int source, object data ) {
      if ( id == m_ownerId ) {
        Beam.EnableInfo info = data as Beam.EnableInfo;
        if ( info.Enabled ) {
          // enabled a beam this signal is bound to.. keep it up for longer.
          m_timeout = 10;
        } else {
          m_complete = true;
        }
      }
    }

    /// <summary>
    /// Payload sent with OnBeamInAngle; FindBeamTargetState fills Valid, Target and Distance.
    /// </summary>
    public class SignalSourceInfo
    {
      public int Id;
      public int Target;
      public float Distance;
      public bool Valid;
    }
  }
}
