/*
 * A mech bay screen with a single back button. The button is named by BackButton and leads to
 * BackBay(), a MainBay by default, and subclasses can change both along with ActivateButtons. The
 * constructor wires the button's click to onBack, and when ActivateButtons is true it first shows
 * only that button among the three back buttons. setCurrent installs the device back handler, and
 * dispose removes the click.
 */
using UnityEngine;
using Engine;
using settings;
using rpc;
using UI;
using utils;
using world.ui.mechbay;

namespace world.ui.mechbay
{
  public class WorldBay : Bay
  {
    public WorldBay(MechBayController controller) : base(controller)
    {
      if (ActivateButtons)
      {
        Transform[] buttons = new Transform[3] {
          UnityUtils.getTransform(m_screen, "Button Back"),
          UnityUtils.getTransform(m_screen, "Button BackPVP"),
          UnityUtils.getTransform(m_screen, "Button ReverseToLoadout")
        };

        foreach (var t in buttons)
        {
          if (t != null)
          {
            // Only the button whose name matches BackButton stays active.
            t.gameObject.SetActive(t.name == BackButton);
          }
        }
      }

      NGUIUtils.setClick(m_screen, BackButton, new EventDelegate.Callback(onBack), true);
    }

    public override void setCurrent()
    {
      m_onBackFurther = ProcessManager.setOnBack(onBackButton);
      
      base.setCurrent();
    }

    public override void dispose(Bay bay)
    {
      NGUIUtils.setClick(m_screen, BackButton, new EventDelegate.Callback(onBack), false);
      base.dispose(bay);
    }

    protected virtual void back()
    {
      setCurrentBay(BackBay());
    }

    protected virtual string BackButton
    {
      get
      {
        return "Button Back";
      }
    }

    protected virtual bool ActivateButtons
    {
      get
      {
        return false;
      }
    }

    protected virtual Bay BackBay()
    {
      return new MainBay(m_mechBay);
    }

    protected override void onBackButton(object data)
    {
      // During a singular tutorial the default back handler runs. Otherwise a click is simulated,
      // so onBack's checks still apply.
      if (NGUIUtils.TUTORIAL_SINGULAR != null)
      {
        ProcessManager.DefaultOnBack(null);
      }
      else
      {
        UnityUtils.clickButton(m_screen, BackButton);
      }
    }

    private void onBack()
    {
      // Moves back only while m_updated is set.
      if (m_updated)
      {
        back(); 
      }
    }
  }
}
