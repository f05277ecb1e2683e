/*
 * Runs the camera sweep shown before a live battle. init hides the HUD and abilities and moves the
 * panel out from under the HUD. It also builds start and end camera points from the away map's
 * first deploy rect and takes over the back button. Each update counts the timer down and moves
 * the camera along an eased path from start to end. When time runs out or the player touches,
 * clicks or presses back, it fades out, and onFadeComplete restores the HUD and moves on to Start
 * or Loadout. dispose returns the panel to the HUD and restores the back handler it replaced.
 */
using System.Collections.Generic;

using rendering;
using settings;
using UI;
using UnityEngine;
using utils;
using world;

namespace combat.phase
{
  public class Flyby : Phase
  {
    // ----- Types -----


    // ----- Variables -----

    private             GameObject[]                m_hudElements         = null;
    private             GameObject                  m_hud                 = null;
    private             Transform                   m_panel               = null;
    private             CombatInstance              m_instance            = null;
    private             Engine.ProcessManager.Callback m_onBackFurther    = null;

    private             float                       m_timeout             = 0f;
    private             Vector3                     m_startPos            = Vector3.one;
    private             Vector3                     m_endPos              = Vector3.one;
    private             bool                        m_fadeIn              = true;
    private             bool                        m_showHud             = true;
    private             bool                        m_backPressed         = false;

    // ----- Methods -----
    public Flyby( bool fadeIn )
    {
      m_fadeIn = fadeIn;
    }

    public override void init()
    {
      base.init();

      Player player = Player.getPlayer( world.UserSerialization.ELocation.Home );

      m_timeout = Settings.Flyby_Seconds;

      m_hud = GameObject.Find( "HUD" );

      if ( m_hud == null )
      {
        m_hud = NGUIUtils.HUD;
      }

      int tutorialStep = Tutorial.currentIndex( player.InitialTargets );
      // Hides the HUD only while the tutorial step is exactly 0. Step -1 (no step) or any step
      // from 1 up shows it, and m_showHud also decides whether onFadeComplete turns the HUD back
      // on.
      m_showHud = ( tutorialStep < 0 || tutorialStep >= 1 );

      GameObject windows = GameObject.Find( "Windows" );

      List<GameObject> lst = new List<GameObject>();
      lst.Add( m_hud );
      lst.Add( CombatUI.Instance.Abilities );
      m_hudElements = lst.ToArray();
      // Both the HUD and the abilities object stay inactive for the whole sweep; only
      // onFadeComplete turns them back on.
      showHud( false );

      m_panel = UnityUtils.getTransform( m_hud, "Panel" );
      // The panel is moved under Windows so that deactivating m_hud does not also hide it. Its own
      // visibility follows m_showHud, and dispose puts it back under the HUD.
      m_panel.transform.parent = windows.transform;
      m_panel.gameObject.SetActive( m_showHud );

      if ( !player.TutorialData.isDone( 5 ) )
      {
        // Until tutorial step 5 is done, the hint is also moved out from under the HUD so it stays
        // visible while the HUD is inactive.
        Transform trans = UnityUtils.getTransform( m_hud, "Hint" );
        trans.parent = windows.transform;
      }

      // -- Camera
      Player awayPlayer = Player.getPlayer( UserSerialization.ELocation.Away );
      Rect[] rects = TerrainTileTemplate.GetMechDeployRects( awayPlayer.MapIndex );

      float extents = 95f;
      // The shape of the first deploy rect picks the sweep axis. When width > height, width goes on X and
      // length on Z; otherwise the two are swapped. This needs at least one rect.
      if ( rects[ 0 ].width > rects[ 0 ].height )
      {
        // Each Settings factor scales the fixed extent; for example, a factor of 0.5 gives 47.5 on
        // that axis.
        m_startPos = new Vector3( extents * Settings.Flyby_CameraWidthStart,
                                  0,
                                  extents * Settings.Flyby_CameraLengthStart );
        m_endPos   = new Vector3( extents * Settings.Flyby_CameraWidthEnd,
                                  0,
                                  extents * Settings.Flyby_CameraLengthEnd );
      }
      else
      {
        m_startPos = new Vector3( extents * Settings.Flyby_CameraLengthStart,
                                  0,
                                  extents * Settings.Flyby_CameraWidthStart );
        m_endPos   = new Vector3( extents * Settings.Flyby_CameraLengthEnd,
                                  0,
                                  extents * Settings.Flyby_CameraWidthEnd );
      }
      // Height is set after the axis choice so both points share one altitude and the sweep moves
      // only across X and Z.
      m_startPos.y = Settings.Flyby_CameraHeight;
      m_endPos.y   = Settings.Flyby_CameraHeight;

      // Set position of camera to before the start
      // Z axis - forwards/backwards
      // X axis - left/right
      // Y axis - Up/Down
      Camera.main.transform.position = m_startPos;
      Camera.main.transform.rotation = Quaternion.identity;
      // With identity rotation, forward is +Z, so this backs the camera off by Flyby_CameraHeight
      // along Z while it still faces m_startPos.
      Camera.main.transform.position -= Camera.main.transform.forward * Settings.Flyby_CameraHeight;

      // Orbiting around m_startPos keeps the camera facing that point. It first turns 45 degrees
      // about its up axis, then 60 degrees about its new right axis, which tilts it to look down.
      Camera.main.transform.RotateAround( m_startPos, Camera.main.transform.up, 45 );
      Camera.main.transform.RotateAround( m_startPos, Camera.main.transform.right, 60 );

      if ( m_fadeIn )
      {
        FullScreenFade.FadeIn( 0.4f );
      }

      settings.Tutorial.InitialTarget initialTarget = Tutorial.getTarget( player.InitialTargets );
      if ( initialTarget != null )
      {
        int index = Tutorial.InitialTargets.IndexOf( initialTarget );
        // Stats names count from 1, so the first initial target reports combat1_flyby.
        StatsManager.tutorial( "combat" + ( index + 1 ) + "_flyby" );
      }

      // setOnBack returns the handler it replaces, and dispose passes that back so the earlier
      // back behaviour returns after the flyby.
      m_onBackFurther = Engine.ProcessManager.setOnBack( onBackButton );
    }

    public override void dispose()
    {
      m_panel.parent = m_hud.transform;
      if ( m_panel.gameObject != null && m_panel.gameObject.activeSelf )
      {
        // have to reset this
        m_panel.gameObject.SetActive( false );
        m_panel.gameObject.SetActive( true );
      }

      m_instance = null;

      Engine.ProcessManager.setOnBack( m_onBackFurther );
      m_onBackFurther = null;

      base.dispose();
    }

    public override void update( float time, CombatInstance instance )
    {
      base.update( time, instance );

      // Once the timer reaches zero this block stops running, so FadeOut starts only once even
      // though update keeps being called during the fade.
      if ( m_timeout > 0 )
      {
        m_timeout -= time;

        // A back press, any touch, or a held left mouse button skips the rest of the sweep by
        // zeroing the timer.
        if ( m_backPressed || Input.touchCount > 0 || Input.GetMouseButton( 0 ) )
        {
          m_timeout = 0;
        }

        if ( m_timeout <= 0 )
        {
          // Kept because onFadeComplete takes no arguments and needs the instance to switch phase.
          m_instance = instance;

          FullScreenFade.FadeOut( onFadeComplete );
        }
        else
        {
          // values 0 to 1, 0 - just started, 1 - timer finished
          float percent = 1f - ( m_timeout / Settings.Flyby_Seconds );

          // add some easing that it starts very slow and end very slow
          // http://docs.unity3d.com/ScriptReference/Mathf.SmoothStep.html
          percent = Mathf.SmoothStep( 0f, 1f, percent );

          // With Flyby_Seconds of 4 and 1 second left, percent is 0.75, which eases to about 0.84,
          // so the camera sits about 84% of the way from start to end.
          Vector3 target = Vector3.Lerp( m_startPos, m_endPos, percent );
          Camera.main.transform.position = target;

          UIDispatcher.viewChanged();
        }
      }
    }

    private void onFadeComplete()
    {
      if ( m_showHud )
      {
        showHud( true );
      }

      // With a tutorial target, the loadout screen is skipped and combat goes straight to Start.
      if ( CombatState.TutorialTarget != null )
      {
        m_instance.setPhase( new combat.phase.Start() );
      }
      else
      {
        m_instance.setPhase( new combat.phase.Loadout( m_instance ) );
      }
    }

    private void showHud( bool show )
    {
      foreach ( GameObject go in m_hudElements )
      {
        if ( go != null )
        {
          // this hud takes a while to disappear so disable it
          // right away
          go.SetActive( show );
        }
      }
    }

    private void onBackButton( object data )
    {
      // Only sets a flag, which the next update reads to end the sweep if the timer is still
      // running.
      m_backPressed = true;
    }
  }
}
