/*
 * A menu for the support structure. It offers info and move, adds upgrade when the inherited check
 * allows it, and drops sell. It also adds an enter action that opens the support screen. Enter is
 * caught before the upgradable-structure handler, and every other click or sprite lookup falls
 * through to that base.
 */
using System.Collections.Generic;
using UnityEngine;

namespace world
{
	public class SupportStructureContextMenu : UpgradableStructureContextMenu
	{
		protected const string ACTION_ENTER = "ui:enterSupport";
		
		public SupportStructureContextMenu()
		{
		}

		protected override string[] getOptions()
		{
			List<string> list = new List<string>{
				ACTION_INFO,
				ACTION_MOVE,
			};

			if(shouldAddUpgradeOption())
				list.Add(ACTION_UPGRADE);

			list.Add(ACTION_ENTER);

			return list.ToArray();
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

        protected override string getSprite(string name)
        {
			if(name == ACTION_ENTER)
				return "ic_SupportPowers";

            return base.getSprite(name);
        }
   }
}
