using System.Collections.Generic;
using Engine;
using UnityEngine;
using PathManager = pathing.PathManager;

namespace units.states {
  /// <summary>
  /// Walks the unit along a path towards the spot from which it can fire at its target, until
  /// the target is in range: success. The path is asked for again when it cannot be found (after
  /// a short wait) or when the target has moved away from its end.
  /// </summary>
  public class ImpulsePathToTargetState : State {
    private const float RETRY_TIMEOUT = 1.0f;
    /// <summary>
    /// The path is found again when the spot moves further than this from the path's end.
    /// </summary>
    private const float REPATH_DISTANCE = 2.0f;

    private GameObject m_gameObject;
    private Vector3[] m_points;
    private Vector3 m_pathEnd;
    private int m_currentNode;
    private int m_id;
    private int m_pathId = -1;
    private float m_retryTimeout;
    private bool m_moving;
    private readonly object m_lock = new object();

    public ImpulsePathToTargetState( string success, GameObject owner )
      : base( success, null ) {
      m_gameObject = owner;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = m_gameObject.GetInstanceID();
      m_points = null;
      m_retryTimeout = 0f;
      m_moving = false;
      return update( 0f );
    }

    public override State.EResult update( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      ObjectManager.Store targetStore = ObjectManager.instance.getStore( store.unitAi.Target );
      if ( targetStore == null || store.unitAi.Weapon == null ) {
        // The attack state around this one ends the attack when the target is gone.
        return EResult.EContinue;
      }
      Vector3 destination = Vector3.zero;
      if ( store.unitAi.GetRange( store, targetStore, ref destination ) == UnitAI.ERange.EInRange ) {
        return EResult.ESuccess;
      }
      lock ( m_lock ) {
        if ( m_points != null && !Movement.reached( m_pathEnd, destination ) ) {
          Vector3 delta = destination - m_pathEnd;
          delta.y = 0f;
          if ( delta.magnitude > REPATH_DISTANCE ) {
            m_points = null;
          }
        }
        if ( m_points == null ) {
          m_retryTimeout -= time;
          if ( m_pathId == -1 && m_retryTimeout <= 0f ) {
            m_retryTimeout = RETRY_TIMEOUT;
            m_pathEnd = destination;
            m_pathId = PathManager.Instance.queuePathfind( new Vector2( store.position.x, store.position.z ),
              new Vector2( destination.x, destination.z ), store.unitAi.PathingPriority, store.locomotor, onPath, null );
          }
          return EResult.EContinue;
        }
        while ( m_currentNode < m_points.Length && Movement.reached( store.position, m_points[m_currentNode] ) ) {
          m_currentNode++;
        }
        // At the end of the path but still out of range: walk the last bit straight.
        Vector3 next = m_currentNode < m_points.Length ? m_points[m_currentNode] : destination;
        if ( !m_moving ) {
          m_moving = true;
          Movement.setMoving( m_id, true );
        }
        Movement.step( m_id, store, next, time );
      }
      return EResult.EContinue;
    }

    private void onPath( bool success, List<Vector2> path, object data ) {
      lock ( m_lock ) {
        m_pathId = -1;
        if ( success && path != null && path.Count > 0 ) {
          ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
          m_points = Movement.toPoints( path, store != null ? store.position.y : 0f );
          m_currentNode = 0;
        }
      }
    }

    public override void exit( Statemachine.EExitState exitState ) {
      lock ( m_lock ) {
        if ( m_pathId != -1 ) {
          PathManager.Instance.cancelPathfind( m_pathId );
          m_pathId = -1;
        }
        m_points = null;
      }
      if ( m_moving ) {
        m_moving = false;
        Movement.setMoving( m_id, false );
      }
      base.exit( exitState );
    }
  }
}
