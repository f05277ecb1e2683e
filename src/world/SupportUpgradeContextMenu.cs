/*
 * A menu for a support structure that is mid-upgrade. It keeps the info, move and bypass options
 * but leaves out sell. It adds an enter action that opens the support screen before the upgrade
 * menu's click handler sees the click. Only the enter sprite is resolved here.
 */
using UnityEngine;
using settings;

namespace world
{
    public class SupportUpgradeContextMenu : UpgradeContextMenu
    {
		protected const string ACTION_ENTER = "ui:enterSupport";

		public SupportUpgradeContextMenu()
		{
		}

        protected override string[] getOptions()
        {
            return new string[]
            {
				ACTION_INFO, ACTION_MOVE, ACTION_BYPASS, ACTION_ENTER
            };
        }

        protected override string getSprite(string name)
        {
			if(name == ACTION_ENTER)
				return "ic_SupportPowers";

            return base.getSprite(name);
        }

        protected override bool handleClick(string action)
        {
			if(action == ACTION_ENTER)
			{
				SupportScreenController.Create();
				return false;
			}

            return base.handleClick(action);
        }
    }
}
