/*
 * A context menu for a structure under repair. It offers only the info action, and the base
 * controller handles that action's label, sprite and click.
 */
using System.Collections.Generic;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;
using utils;
using settings;

namespace world
{
    public class RepairingContextMenu : ContextMenuController
    {
        public RepairingContextMenu()
        {
        }

        protected override string[] getOptions()
        {
            return new string[]
            {
                ACTION_INFO
            };
        }
    }
}
