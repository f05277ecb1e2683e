/*
 * Menu for cap structures that always offers info and move, and adds upgrade only when
 * shouldAddUpgradeOption allows it, with no sell or bypass entry.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;
using UI;
using world.ui;
using world.ui.mechbay;


namespace world
{
    public class CapStructureContextMenu : UpgradableStructureContextMenu
    {
		protected override string[] getOptions()
		{
			List<string> options = new List<string>(new string[] {
					ACTION_INFO,
					ACTION_MOVE} );
			if( shouldAddUpgradeOption() )
				options.Add(ACTION_UPGRADE);
			return options.ToArray();		
		}
	}
}
