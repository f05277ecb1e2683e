using Engine;
using settings;
using world.ui.mechbay;

namespace units.states.structure {
  /// <summary>
  /// The idle state of the player's hangar: clicking the hangar opens the mech bay, as the Rigs
  /// button does through openHangar.
  /// </summary>
  public class HangarState : TemplateState {
    private const string LOCATION = "hangar_home";

    public HangarState() {
    }

    /// <summary>
    /// Opens the mech bay on the player's own rigs.
    /// </summary>
    public static void openHangar() {
      MechBayController.Create( false, null, null, null, LOCATION );
    }

    public override void click() {
      openHangar();
    }
  }
}
