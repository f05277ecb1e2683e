/*
 * An info controller for components whose ShowBars override always returns true.
 */
using UnityEngine;
using settings;
using UI;

namespace world.ui
{
  public class ComponentInfoController : WindowInfoController
  {
    public ComponentInfoController()
      : base ()
    {
    }

    protected override bool ShowBars
    {
      get
      {
        return true;
      }
    }  
  }
}
