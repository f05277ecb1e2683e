/*
 * Context menu for build targets that offers info, move, sell and bypass. It points the bypass
 * confirmation at the build query notice key and gives the bypass button its own localized label
 * in place of the base one.
 */
using Engine;
using utils;
using settings;
using combat;
using units;
using UI;
using world.ui;
using world.ui.mechbay;
using UnityEngine;
using units.states;

namespace world
{
    public class BuildContextMenu : BypassContextMenu
    {
	protected override string[] getOptions()
	{
	    string[] default_options = new string[]
	    {
		ACTION_INFO,
		ACTION_MOVE,
		ACTION_SELL,
		ACTION_BYPASS
	    };

	    return default_options;
	}

	protected override string QueryString
	{
	    get { return "notices:build_bypassQuery"; }
	}

	protected override string NoCashString
	{
	    get { return "notices:build_bypassNoCash"; }
	}

	protected override string getLabel(string action)
	{
	    if(action == ACTION_BYPASS)
		return Localizer.lookup("ui:buildBypass", null);

	    return base.getLabel(action);
	}
    }
}
