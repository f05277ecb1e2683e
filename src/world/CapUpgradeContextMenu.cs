/*
 * Cap upgrade menu offering info, move and bypass but, unlike the build menu, no sell action.
 */
using UnityEngine;
using utils;
using UI;
using world.ui;
using world.ui.mechbay;

namespace world
{
    public class CapUpgradeContextMenu : UpgradeContextMenu
    {
	protected override string[] getOptions()
	{
	    string[] default_options = new string[]
	    {
		ACTION_INFO,
		ACTION_MOVE,
		ACTION_BYPASS
	    };

	    return default_options;
	}
    }
}
