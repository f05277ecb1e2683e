using System.Collections.Generic;
using Engine;
using combat;
using UnityEngine;

namespace units.states {
  /// <summary>
  /// Moving a unit from the AI's states: each step goes from the unit's stored position towards
  /// a point at the unit's speed (locomotor MaxSpeed times the AI's speed modifier) and is handed
  /// to the main thread as a MoveToAndRotate event; the biped controller is told where the unit
  /// walks.
  /// </summary>
  internal static class Movement {
    /// <summary>
    /// A point this close (XZ) counts as reached.
    /// </summary>
    public const float ARRIVE_DISTANCE = 0.1f;

    /// <summary>
    /// Moves the unit one step towards target and returns its new position; the step never
    /// passes the target.
    /// </summary>
    public static Vector3 step( int id, ObjectManager.Store store, Vector3 target, float time ) {
      Vector3 pos = store.position;
      Vector3 delta = target - pos;
      delta.y = 0f;
      float distance = delta.magnitude;
      float speed = store.locomotor != null ? store.locomotor.MaxSpeed : 0f;
      speed *= store.unitAi.SpeedModifier;
      float move = speed * time;
      Vector3 newPos = target;
      if ( distance > move && distance > 0f ) {
        newPos = pos + delta * ( move / distance );
      }
      newPos.y = pos.y;
      CombatInstance.EventQueue.addEvent( new MoveToAndRotate( id, newPos, pos ) );
      if ( BipedController.OnBipedMove != null ) {
        BipedController.OnBipedMove( id, target );
      }
      return newPos;
    }

    public static bool reached( Vector3 pos, Vector3 target ) {
      Vector3 delta = target - pos;
      delta.y = 0f;
      return delta.magnitude <= ARRIVE_DISTANCE;
    }

    public static Vector3[] toPoints( List<Vector2> path, float y ) {
      Vector3[] points = new Vector3[path.Count];
      for ( int i = 0; i < path.Count; ++i ) {
        points[i] = new Vector3( path[i].x, y, path[i].y );
      }
      return points;
    }

    /// <summary>
    /// Turns source about the world up axis towards targetPos, by at most maxDegrees.
    /// </summary>
    public static void turnTowards( Transform source, Vector3 targetPos, float maxDegrees ) {
      Vector3 forward = source.forward;
      forward.y = 0f;
      Vector3 dir = targetPos - source.position;
      dir.y = 0f;
      if ( forward.sqrMagnitude < 0.0001f || dir.sqrMagnitude < 0.0001f ) {
        return;
      }
      forward.Normalize();
      dir.Normalize();
      // Signed yaw from forward to dir: positive turns clockwise seen from above.
      float angle = Mathf.Atan2( Vector3.Cross( forward, dir ).y, Vector3.Dot( forward, dir ) ) * Mathf.Rad2Deg;
      angle = Mathf.Clamp( angle, -maxDegrees, maxDegrees );
      source.rotation = Quaternion.AngleAxis( angle, Vector3.up ) * source.rotation;
    }

    /// <summary>
    /// Whether targetPos lies within the cone of the full angle angleRadians around source's
    /// forward (XZ); a target on top of the source counts as inside.
    /// </summary>
    public static bool inAngle( Transform source, Vector3 targetPos, float angleRadians ) {
      Vector3 forward = source.forward;
      forward.y = 0f;
      Vector3 dir = targetPos - source.position;
      dir.y = 0f;
      if ( dir.sqrMagnitude < 0.0001f ) {
        return true;
      }
      forward.Normalize();
      dir.Normalize();
      float dot = Mathf.Clamp( Vector3.Dot( forward, dir ), -1f, 1f );
      return Mathf.Acos( dot ) <= angleRadians * 0.5f;
    }

    public static void setMoving( int id, bool moving ) {
      StateDispatcher.setAnimation( id, MechAnimController.EMode.Move, moving );
    }
  }
}
