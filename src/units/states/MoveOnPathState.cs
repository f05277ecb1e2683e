using System.Collections.Generic;
using Engine;
using UnityEngine;
using PathManager = pathing.PathManager;
using WorldGrid = world.WorldGrid;

namespace units.states {
  /// <summary>
  /// Moves the unit to its AI's Destination along a path found by the path manager: the path is
  /// asked for on entry, the unit stands until it comes back and then walks it point by point.
  /// Success once the last point is reached; failure when no path can be found.
  /// </summary>
  public class MoveOnPathState : State {
    private GameObject m_gameObject;
    private Vector3[] m_points;
    private int m_currentNode;
    private int m_id;
    private int m_pathId = -1;
    private bool m_pathFailed;
    private bool m_moving;
    private readonly object m_lock = new object();

    public MoveOnPathState( string success, string failure, GameObject owner )
      : base( success, failure ) {
      m_gameObject = owner;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = m_gameObject.GetInstanceID();
      m_points = null;
      m_currentNode = 0;
      m_pathFailed = false;
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EFailure;
      }
      Vector3 destination = getDestination( store );
      if ( Movement.reached( store.position, destination ) ) {
        return EResult.ESuccess;
      }
      m_pathId = PathManager.Instance.queuePathfind( new Vector2( store.position.x, store.position.z ),
        new Vector2( destination.x, destination.z ), store.unitAi.PathingPriority, store.locomotor, onPath, null );
      if ( m_pathId == -1 ) {
        return EResult.EFailure;
      }
      return EResult.EContinue;
    }

    /// <summary>
    /// Where the unit goes: the Destination its AI was given, on the grid, or the nearest free cell
    /// to it that the unit can reach when a structure or a wall stands there.
    /// </summary>
    protected virtual Vector3 getDestination( ObjectManager.Store store ) {
      return WorldGrid.instance.getClearPos( store.position, PathManager.Instance.validate( store.unitAi.Destination ), m_id, 0,
        store.locomotor.Hover, store.unitAi.attacker(), store.unitAi.Large );
    }

    private void onPath( bool success, List<Vector2> path, object data ) {
      lock ( m_lock ) {
        m_pathId = -1;
        if ( success && path != null && path.Count > 0 ) {
          ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
          m_points = Movement.toPoints( path, store != null ? store.position.y : 0f );
          m_currentNode = 0;
        } else {
          m_pathFailed = true;
        }
      }
    }

    public override State.EResult update( float time ) {
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      lock ( m_lock ) {
        if ( m_pathFailed ) {
          return EResult.EFailure;
        }
        if ( m_points == null ) {
          return EResult.EContinue;
        }
        // Points already reached are skipped, so one step never turns back.
        while ( m_currentNode < m_points.Length && Movement.reached( store.position, m_points[m_currentNode] ) ) {
          m_currentNode++;
        }
        if ( m_currentNode >= m_points.Length ) {
          return EResult.ESuccess;
        }
        if ( !m_moving ) {
          m_moving = true;
          Movement.setMoving( m_id, true );
        }
        Movement.step( m_id, store, m_points[m_currentNode], time );
      }
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      if ( m_pathId != -1 ) {
        PathManager.Instance.cancelPathfind( m_pathId );
        m_pathId = -1;
      }
      if ( m_moving ) {
        m_moving = false;
        Movement.setMoving( m_id, false );
      }
      m_points = null;
      base.exit( exitState );
    }
  }
}
