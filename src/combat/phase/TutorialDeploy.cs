using Engine;
using settings;
using UnityEngine;
using utils;
using world.tutorial;

namespace combat.phase
{
  /// <summary>
  /// Live deploy for the first combat. The "firstCombat" sequence drives it, with tutorial input
  /// and a tutorial battle.
  /// </summary>
  public class TutorialDeploy : LiveDeploy
  {
    public TutorialDeploy()
    {
    }

    public override void init()
    {
      base.init();

      settings.TutorialSequences.SequenceTemplate flow =
          settings.TutorialSequences.getSequence( "firstCombat" );

      flow.execute( -1 );
    }

    /// <summary>
    /// Adds the UI specific to the tutorial.
    /// </summary>
    protected override void addUI()
    {
      // move the abilities display
      Transform ability = UnityUtils.getTransform( CombatUI.Instance.Abilities, "UI Grid" );
      Vector3 pos = ability.localPosition;
      // The original grid height is stored before the 200-unit drop.
      TutorialAbilityIdle.GridHeight = pos.y;
      pos.y += -200;
      ability.localPosition = pos;

      // the label for tutorial tips sits underneath the mechs
      Transform tips = UnityUtils.getTransform( NGUIUtils.HUD, "Label Tips" );
      // Tips move under Windows so they are not tied to the HUD.
      tips.parent = NGUIUtils.Windows.transform;
    }

    /// <summary>
    /// This empty override stops the base deploy from running its active() step.
    /// </summary>
    protected override void active()
    {
    }

    /// <summary>
    /// Callback for when all other screens are closed.
    /// </summary>
    private void onScreenClosed()
    {
      UI.UIDispatcher.Instance.OnShowHud();

      CombatState.PhaseState = CombatState.EPhaseState.Active;
    }

    protected override void start( CombatInstance instance, bool allMechs )
    {
      // Input is turned off before the base start runs. onScreenClosed turns it back on.
      CombatState.PhaseState = CombatState.EPhaseState.NotActive;

      base.start( instance, allMechs );
    }

    protected override Phase battlePhase()
    {
      return new TutorialBattle();
    }

    protected override Layer Layer()
    {
      return new TutorialDeployIdle();
    }
  }
}
