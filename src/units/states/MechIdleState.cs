using Engine;
using UnityEngine;
using world;
using PathManager = pathing.PathManager;

namespace units.states {
  /// <summary>
  /// A mech standing still. Every CHECK_TIMEOUT seconds it checks that it is not standing on
  /// another unit or a blocked cell; if it is, it takes the nearest clear position as its
  /// destination and moves there (success). Once the grid has changed (a wall shot down), a move
  /// order cut short by a structure or a wall goes on to the nearest cell to it that is now reached.
  /// </summary>
  public class MechIdleState : State {
    private const float CHECK_TIMEOUT = 0.5f;
    /// <summary>
    /// A clear position closer than this is where the mech already stands.
    /// </summary>
    private const float AVOID_DISTANCE = 0.5f;

    private PlayerAI m_ai;
    private float m_timeout;
    private int m_id;
    private bool m_gridUpdated;

    public MechIdleState( string success, PlayerAI ai )
      : base( success, null ) {
      m_ai = ai;
    }

    public override State.EResult enter( object data ) {
      base.enter( data );
      m_id = m_ai.gameObject.GetInstanceID();
      m_timeout = CHECK_TIMEOUT;
      StateDispatcher.setAnimation( m_id, MechAnimController.EMode.Idle, true );
      m_gridUpdated = false;
      WorldGrid.instance.OnUpdated += onGridUpdated;
      return EResult.EContinue;
    }

    public override State.EResult update( float time ) {
      m_timeout -= time;
      if ( m_timeout > 0f ) {
        return EResult.EContinue;
      }
      m_timeout = CHECK_TIMEOUT;
      ObjectManager.Store store = ObjectManager.instance.getStore( m_id );
      if ( store == null ) {
        return EResult.EContinue;
      }
      if ( m_gridUpdated ) {
        m_gridUpdated = false;
        Vector3 order = PathManager.Instance.validate( m_ai.Destination );
        Vector3 reach = WorldGrid.instance.getClearPos( store.position, order, m_id, 0, false, m_ai.attacker(), m_ai.Large );
        Vector2 to = new Vector2( order.x, order.z );
        if ( Vector2.Distance( new Vector2( reach.x, reach.z ), to ) + AVOID_DISTANCE < Vector2.Distance( new Vector2( store.position.x, store.position.z ), to ) ) {
          return EResult.ESuccess;
        }
      }
      Vector3 clear = WorldGrid.instance.getClearPos( store.position, m_id, 0, false, m_ai.attacker(), m_ai.Large, null );
      Vector3 delta = clear - store.position;
      delta.y = 0f;
      if ( delta.magnitude > AVOID_DISTANCE ) {
        m_ai.Destination = clear;
        return EResult.ESuccess;
      }
      return EResult.EContinue;
    }

    public override void exit( Statemachine.EExitState exitState ) {
      StateDispatcher.setAnimation( m_id, MechAnimController.EMode.Idle, false );
      WorldGrid.instance.OnUpdated -= onGridUpdated;
      base.exit( exitState );
    }

    private void onGridUpdated() {
      m_gridUpdated = true;
    }
  }
}
