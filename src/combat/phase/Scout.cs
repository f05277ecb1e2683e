/*
 * Runs the scouting view of an enemy base. init hides the timer and mechs, adds the ScoutIdle
 * layer and stores the generated base. It then sets up Attack (hidden on Visit, with its cost UI
 * hidden when attacking is free) and Return, hides Pause and Quit, and centres the camera on the
 * base. A paid Attack sets m_attack; the next update lifts the camera and fades out, and
 * onFadeComplete switches the mode to Live and opens Loadout. Return leaves by loading the world
 * scene or fading to the meta scene. m_exiting stops either action from running twice.
 */
using UnityEngine;

using meta;
using rendering;
using settings;
using UI;
using utils;
using world;

namespace combat.phase
{
  public class Scout : Phase
  {
    // ----- Variables -----

    private int[]               m_attackCost      = null;

    private Transform[]         m_existingButtons = null;
    private Transform           m_attackButton    = null;
    private Transform           m_homeButton      = null;
    private CombatInstance      m_instance        = null;

    private bool                m_attack          = false;
    private bool                m_exiting         = false;

    // ----- Methods -----
    public Scout()
    {

    }

    public override void init()
    {
      base.init();

      Player player = Player.getPlayer( world.UserSerialization.ELocation.Home );

      // Turn off space timer
      GameObject timer = GameObject.Find( "Timer" );
      timer.SetActive( false );

      GameObject mechs = GameObject.Find( "Mechs" );
      mechs.SetActive( false );

      WorldDispatcher.Init();

      UIDispatcher.Instance.OnRestartLayers += onRestartLayers;

      Engine.LayerManager.Current.addLayer( new world.ScoutIdle() );

      // store the defender base and asteroids since they were generated
      // for us
      Engine.ObjectManager.instance.store();

      m_attackButton = UnityUtils.getTransform( CombatUI.Instance.HUD, "Button Attack" );
      if ( CombatState.Mode == CombatState.EMode.Visit )
      {
        m_attackButton.gameObject.SetActive( false );
      }
      else
      {
        m_attackButton.gameObject.SetActive( true );

        NGUIUtils.setClick( m_attackButton.gameObject, onAttack );
        NGUIUtils.setLabel( m_attackButton.gameObject, "Label", Localizer.lookup( "meta", "popupAttack" ) );
      }

      m_attackCost = null;
      // Threat battles never charge, so m_attackCost stays null for them.
      if ( CombatState.Type != CombatState.EType.Threat )
      {
        m_attackCost = MetaMap.getAttackCost( player.CommandRank );
        //check if there is any cost
        //if not then do not charge the player
        if ( CostUtils.numCosts( m_attackCost ) == 0 )
        {
          // A cost with no entries is treated as free, so onAttack skips spend entirely.
          m_attackCost = null;
        }
      }

      if ( m_attackCost != null )
      {
        // The button shows a single non-zero entry of the cost; its index picks both the text and
        // the icon.
        int resource = CostUtils.nonZeroCost( m_attackCost );
        int index = CostUtils.nonZeroIndex( m_attackCost );
        NGUIUtils.setLabel( m_attackButton.gameObject,
                            "Label Cost",
                            TextUtils.getResourceString( index, resource ) );

        Transform trans = UnityUtils.getTransform( m_attackButton.gameObject, "2 Resource" );
        UnityUtils.setButtonResourceIcon( trans.gameObject, index );
        // Refreshes the player's own amounts for resource indices 0 and 1 beside the cost.
        setResource( "Label PlayerPhazon", 0 );
        setResource( "Label PlayerCredits", 1 );
      }
      else
      {
        // Free attack: the cost icon, cost label and resources panel are hidden, and the main
        // label is moved to y -16.
        Transform trans = UnityUtils.getTransform( m_attackButton.gameObject, "2 Resource" );
        trans.gameObject.SetActive( false );

        trans = UnityUtils.getTransform( m_attackButton.gameObject, "Label Cost" );
        trans.gameObject.SetActive( false );

        trans = UnityUtils.getTransform( CombatUI.Instance.HUD, "Resources" );
        trans.gameObject.SetActive( false );

        trans = UnityUtils.getTransform( m_attackButton.gameObject, "Label" );
        trans.localPosition = new Vector3( 0, -16, 0 );
      }

      m_homeButton = UnityUtils.getTransform( CombatUI.Instance.HUD, "Button Return" );
      m_homeButton.gameObject.SetActive( true );
      NGUIUtils.setClick( m_homeButton.gameObject, onHome );

      NGUIUtils.setLabel( m_homeButton.gameObject, "Label", Localizer.lookup( "ui:scout_Home" ) );

      if ( CombatState.Mode == CombatState.EMode.Visit &&
           CombatState.Location == 0 )
      {
        // Visiting at location 0 shows a home icon, matching onHome, which loads the world scene
        // in that case.
        UISprite spriteIcon = UnityUtils.getTransform( m_homeButton.gameObject, "Sprite Icon" ).GetComponent<UISprite>();
        spriteIcon.spriteName = "ic_Home";
      }

      // disable existing buttons (pause, quit)
      m_existingButtons = new Transform[]
      {
        UnityUtils.getTransform( CombatUI.Instance.HUD, "Button Pause" ),
        UnityUtils.getTransform( CombatUI.Instance.HUD, "Button Quit" )
      };

      showExistingButtons( false );

      // set camera over defender's base
      GameObject baseObj = Engine.ObjectManager.instance.getObject( "MainHull" );
      if ( baseObj == null )
      {
        // Falls back to the first enemy unit, which requires at least one enemy unit to exist.
        baseObj = Engine.ObjectManager.instance.EnemyUnits[ 0 ];
      }

      WorldCamera.instance.setPosition( baseObj.transform.position );

      // The back button behaves like Return.
      Engine.ProcessManager.setOnBack( onHome );
    }

    private void setResource( string label, int resource )
    {
      Player player = Player.getPlayer( world.UserSerialization.ELocation.Home );

      // Example: 500 held against a cap of 2000 sets the slider to 0.25.
      float currentCash = player.getResource( (int)resource );
      NGUIUtils.setLabel( NGUIUtils.HUD, label,
                          TextUtils.getResourceString( resource, currentCash ) );

      Transform trans = UnityUtils.getTransform( NGUIUtils.HUD, "Resources" );

      UISlider[] sliders = trans.GetComponentsInChildren<UISlider>();
      int[] caps = Settings.calculateResourceCaps();
      float resourceCap = caps[ resource ];
      float percent = currentCash / resourceCap;

      // Sliders are indexed by resource number, so their child order under Resources must match
      // resource indices.
      sliders[ resource ].value = percent;
    }

    public override void dispose()
    {
      WorldDispatcher.Dispose();

      UIDispatcher.Instance.OnRestartLayers -= onRestartLayers;

      // Undoes the lift that leaveScene applies.
      WorldCamera.instance.AdditionalLift = 0;

      showExistingButtons( true );

      if ( m_attackButton != null && m_attackButton.gameObject != null )
      {
        m_attackButton.gameObject.SetActive( false );
      }
      m_attackButton = null;

      if ( m_homeButton != null && m_homeButton.gameObject != null )
      {
        m_homeButton.gameObject.SetActive( false );
      }
      m_homeButton = null;

      m_instance = null;

      // Clears the back handler so Scout's handler does not outlive the phase.
      Engine.ProcessManager.setOnBack( null );

      base.dispose();
    }

    public override void update( float time, CombatInstance instance )
    {
      if ( m_attack )
      {
        // Do not go through m_attack again after it's assigned
        if ( m_instance == null )
        {
          // Do this check to make sure that m_attack is not processed
          // again before fade complete and new phase assigned.
          m_instance = instance;

          leaveScene();

          FullScreenFade.FadeOut( onFadeComplete );
        }

        // only update the camera
        WorldCamera.instance.update( time );
      }
      else
      {
        WorldInput.instance.update( time );
        WorldCamera.instance.update( time );

        Engine.LayerManager.Current.update( time );

        base.update( time, instance );
      }
    }

    private void onFadeComplete()
    {
      // Fully exit the scene
      Engine.LayerManager.Current.removeAll();

      // Set the mode to live so that the loadout scene can pick
      // it up
      CombatState.Mode = CombatState.EMode.Live;

      m_instance.setPhase( new Loadout( m_instance ) );
    }

    private void onAttack()
    {
      if ( !m_exiting )
      {
        if ( m_attackCost == null )
        {
          m_exiting = true;
          m_attack = true;
        }
        else
        {
          Player player = Player.getPlayer( UserSerialization.ELocation.Home );

          // On success the purchase is sent to the server and the exit starts. On NoCash a
          // purchase dialog opens, and any other result does nothing.
          Player.EBuyResult result = player.spend( m_attackCost, Player.EUpdateResourcesContext.Scout );
          if ( result == Player.EBuyResult.Success )
          {
            rpc.Player.buy_attack( player.CommandRank, false, player.resources() );
            m_exiting = true;
            m_attack = true;
          }
          else if ( result == Player.EBuyResult.NoCash )
          {
            world.ui.PurchaseResourcesController.Create( m_attackCost,
                                                         "notices:meta_attackNoCash",
                                                         onPurchasedResources,
                                                         null,
                                                         "metaAttack" );
          }
        }
      }
    }

    private void onPurchasedResources( world.ui.PurchaseResourcesController.EResult result, object data )
    {
      if ( result == world.ui.PurchaseResourcesController.EResult.Success )
      {
        // After buying resources, onAttack runs again to retry the spend.
        onAttack();
      }
    }

    private void onHome()
    {
      onHome( null );
    }
    private void onHome( object data )
    {
      if ( !m_exiting )
      {
        m_exiting = true;

        // Records the scout with the server before leaving.
        rpc.Transaction.create( CombatState.TargetUserId, "scout", "true" );

        leaveScene();

        if ( CombatState.Mode == CombatState.EMode.Visit &&
             CombatState.Location == 0 )
        {
          LoadSceneInstance.LoadScene( LoadSceneInstance.ESceneType.World );
        }
        else
        {
          FullScreenFade.FadeOut( "MetaScene2" );
        }
      }
    }

    private void onRestartLayers()
    {
      // Rebuilds the layer stack so only ScoutIdle remains.
      Engine.LayerManager.Current.removeAll();
      Engine.LayerManager.Current.addLayer( new ScoutIdle() );
    }

    private void showExistingButtons( bool show )
    {
      foreach ( Transform trans in m_existingButtons )
      {
        if ( trans != null && trans.gameObject != null )
        {
          trans.gameObject.SetActive( show );
        }
      }
    }

    private void leaveScene()
    {
      WorldDispatcher.idleEnded();

      // Raises the camera by 20 for the exit; dispose resets it to 0.
      WorldCamera.instance.AdditionalLift = 20;
    }
  }
}
