/*
 * Live battle for the tutorial; init also sets the static ACTIVE flag.
 */
namespace combat.phase
{
  public class TutorialBattle : LiveBattle
  {
    // ----- Methods -----
    public TutorialBattle()
    {
    }

    public static bool ACTIVE = false;
    public override void init()
    {
      base.init();
      ACTIVE = true;
    }
  }
}
