using combat.replay;
using world;

namespace combat.phase
{
  /// <summary>
  /// On its first update this creates the attacker's mechs and, in Live mode, builds the starting
  /// state of the replay. It then picks the deploy phase.
  /// </summary>
  public class Start : Phase
  {
    // ----- Methods -----
    public Start()
    {
    }

    public override void init()
    {
      base.init();

      rendering.FullScreenFade.FadeIn( 0.4f );
    }

    public override void update( float time, CombatInstance instance )
    {
      base.update( time, instance );

      createPlayerMechs();

      Player player = Player.getPlayer( UserSerialization.ELocation.Home );
      // build initial state of replay
      if ( CombatState.Mode == CombatState.EMode.Live )
      {
        // Each mech is stored with its id, template and current damage, plus its reinforcement
        // flag. ReinforcementState must have an entry at every mech index.
        CombatState.Replay = new combat.replay.Replay( CombatState.Mechs.Count );
        CombatState.Replay.PlayerBlob = UserSerialization.savePlayerForReplay();
        CombatState.Replay.Blob = UserSerialization.GetBlob( UserSerialization.ELocation.Away );
        CombatState.Replay.setStats();

        int index = 0;
        foreach ( Mech mech in CombatState.Mechs )
        {
          Mech repMech = new Mech();
          repMech.Id = mech.Id;
          repMech.Template = mech.Template;
          repMech.Damage = player.MechData.getDamage( mech.Id );

          CombatState.Replay.addMech( repMech, CombatState.ReinforcementState[ index ] );
          index++;
        }
      }

      if ( CombatState.Mode == CombatState.EMode.Live )
      {
        // Until tutorial step 1 is done, placement runs as the tutorial version.
        if ( !player.TutorialData.isDone( 1 ) )
        {
          instance.setPhase( new TutorialDeploy() );
        }
        else
        {
          instance.setPhase( new LiveDeploy() );
        }
      }
      else
      {
        // Every mode other than Live goes to ReplayDeploy.
        instance.setPhase( new ReplayDeploy( instance ) );
      }
    }

    /// <summary>
    /// Create a mech for combat. Mechs not put in groundPositions are still
    /// created and need to be hidden.
    /// </summary>
    private void createMechForCombat( Mech mech, int id, string allianceInsignia )
    {
      bool reinforcement = CombatState.ReinforcementState[ id ];

      UnityEngine.GameObject obj = units.UnitFactory.CreateMech( mech, id,
        UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity,
        reinforcement, allianceInsignia );

      // Mechs are parked 2000 units up, out of view, until placement moves them.
      obj.transform.position = UnityEngine.Vector3.up * 2000;
    }

    private void createPlayerMechs()
    {
      if ( CombatState.Mode == CombatState.EMode.Replay )
      {
        // In replay mode the mech list is rebuilt from the recording in order, so each id matches
        // its index.
        CombatState.Mechs = new System.Collections.Generic.List<world.Mech>();

        // use the mechs for replay
        CombatState.ReinforcementState = CombatState.Replay.Reinforcments;
        for ( int i = 0; i < CombatState.Replay.Mechs.Count; ++i )
        {
          CombatState.Mechs.Add( CombatState.Replay.Mechs[ i ] );
          createMechForCombat( CombatState.Replay.Mechs[ i ], i,
                               CombatState.Replay.AttackerAllianceInsignia );
        }
      }
      //in tutorial state, mechs may be created, but there is no replay
      else if ( CombatState.Mechs != null )
      {
        //create mechs as normal for all other levels of combat
        for ( int i = 0;
             i < CombatState.Mechs.Count;
             ++i )
        {
          createMechForCombat( CombatState.Mechs[ i ],
                               i,
                               null );
        }
      }

      // set the damage of the mechs that are being used
      Player player = Player.getPlayer( world.UserSerialization.ELocation.Home );
      // This runs in every mode, even when no mechs were created.
      player.combatStarted();
    }
  }
}
