/*
 * Finds a player target for a beam reflector. After a target is found, it walks back through the
 * beams that feed the owner until it reaches their sources. It then tells each source the target
 * through OnBeamInAngle.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;
using units.states.structure;

namespace units.states {
  public class FindBeamTargetState : FindPlayerTargetState {
    private List<int> m_touchedBeams;
    private int m_ownerId;

    public FindBeamTargetState( string success )
      : base( success ) {
      m_touchedBeams = new List<int>();
    }

    public override State.EResult enter( object data ) {
      m_ownerId = Owner.GetInstanceID();

      return base.enter( data );
    }

    protected override bool targetFound( int target ) {
      // The base result is discarded; the return value says whether any source was notified.
      base.targetFound( target );

      // Cleared on each search so every chain is walked anew.
      m_touchedBeams.Clear();

      bool result = getParent( m_ownerId, target );

      return result;
    }

    /// <summary>
    /// Depth-first walk. Any store whose unitAi is not a BeamReflectorAI counts as a source.
    /// m_touchedBeams blocks cycles: if A lists B and B lists A, the second visit to A returns
    /// false. The result is true when at least one source was reached.
    /// </summary>
    private bool getParent( int id, int target ) {
      bool result = false;

      if ( !m_touchedBeams.Contains( id ) ) {
        m_touchedBeams.Add( id );
        ObjectManager.Store store = ObjectManager.instance.getStore( id );
        if ( store != null ) {
          if ( store.unitAi is BeamReflectorAI ) {
            List<int> parents = ( store.unitAi as BeamReflectorAI ).Beams;
            foreach ( int parent in parents ) {
              if ( getParent( parent, target ) ) {
                result = true;
              }
            }
          } else {
            // signal source
            SignalSourceState.SignalSourceInfo info = new SignalSourceState.SignalSourceInfo();
            info.Valid = true;
            info.Target = target;
            // The sent info has Valid true, the found target and Distance 1; Id is left at its
            // default.
            info.Distance = 1;
            StateDispatcher.instance.OnBeamInAngle( id, info );
            result = true;
          }
        }
      }

      return result;
    }

  }
}
