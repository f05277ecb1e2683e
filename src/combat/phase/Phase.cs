/*
 * Base class of every combat phase; its init, update and dispose do nothing.
 */
namespace combat.phase
{
  public class Phase
  {
    // ----- Methods -----
    public Phase()
    {
    }

    public virtual void init()
    {
    }

    public virtual void update( float time, CombatInstance instance )
    {
    }

    public virtual void dispose()
    {
    }
  }
}
