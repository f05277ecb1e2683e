/*
 * Plays back a recorded battle. Each update executes pending replay events before the base Battle
 * update. A camera-moved event starts a one-second eased pan from the camera's current position to
 * the recorded one. init raises OnStart itself.
 */
using UnityEngine;
namespace combat.phase
{
  public class ReplayBattle : Battle
  {
    // --- Variables -----

    private Vector3 m_source = Vector3.zero;
    private Vector3 m_dest = Vector3.zero;
    private float m_timeout = 0;
    // ----- Methods -----
    public ReplayBattle()
    {
    }

    public override void init()
    {
      base.init();
      m_source = Vector3.zero;
      m_dest = Vector3.zero;

      CombatDispatcher.instance.OnStart();
      CombatDispatcher.instance.OnCameraMoved += onCameraMoved;
    }

    public override void dispose()
    {
      CombatDispatcher.instance.OnCameraMoved -= onCameraMoved;

      base.dispose();
    }

    public override void update( float time, CombatInstance instance )
    {
      CombatState.Replay.execute();

      base.update( time, instance );

      if ( m_timeout > 0 )
      {
        m_timeout -= time;
        if ( m_timeout <= 0 )
        {
          // Clamping to zero makes the last frame use percent 1, so the camera lands exactly on
          // the recorded position.
          m_timeout = 0;
        }
        // values 0 to 1, 0 - just started, 1 - timer finished
        float percent = 1f - ( m_timeout / 1.0f );

        // add some easing that it starts very slow and end very slow
        // http://docs.unity3d.com/ScriptReference/Mathf.SmoothStep.html
        percent = Mathf.SmoothStep( 0f, 1f, percent );

        // Halfway through the pan, percent is 0.5 and SmoothStep also gives 0.5, so the camera is
        // midway between the two points.
        world.WorldCamera.instance.setPosition( Vector3.Lerp( m_source, m_dest, percent ) );
      }
    }

    private void onCameraMoved( object data )
    {
      m_source = world.WorldCamera.instance.Position;
      m_dest = (Vector3)data;
      // A new event during a pan restarts it from wherever the camera is now.
      m_timeout = 1;
    }
  }
}
