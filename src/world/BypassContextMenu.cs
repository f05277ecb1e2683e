/*
 * Adds a bypass action to context menus, priced by a dispatcher handler keyed by the target's
 * instance ID. Clicking bypass opens a spend confirmation when the player can afford it, and the
 * resource purchase screen when they cannot. A Yes answer fires the bypass and template-upgrade
 * events, then saves. While the menu is open it re-reads the cost every frame and closes itself
 * once the third cost entry reaches zero. Subclasses supply the query text key through
 * QueryString.
 */
using System.Collections.Generic;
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
    public class BypassContextMenu : ContextMenuController
    {
	protected const string ACTION_BYPASS = "ui:bypass";

	protected override bool handleClick(string action)
	{
	    if(action == ACTION_BYPASS)
	    {
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);

		int[] costs = onGetBypassCost();

		if(player.canBuy(costs) == Player.EBuyResult.Success)
		{
		    SpendInfluenceQueryPopupLayer layer = new SpendInfluenceQueryPopupLayer(QueryString, PopupLayer.EType.YesNo, onBypassQueryResult, null, onGetBypassCost);
		    layer.Header = Localizer.lookup("notices", "build_bypassQueryHeader", null);
		    layer.AdditionalCameras.Add(NGUIUtils.UiCam);
		    layer.DisplayObjectLayer = NGUIUtils.LAYER_FOREGROUND_OBJECT;
		    LayerManager.Current.addLayer(layer);
		    return true;
		}

		// Not affordable: the purchase screen is shown for the full cost array, and the click
		// still counts as handled.
		int[] cost = costs;
		string header = Localizer.lookup("notices", "generic_notEnoughInfluence", null);
		List<Camera> additional = new List<Camera>();
		additional.Add(NGUIUtils.UiCam);
		PurchaseResourcesController.Create(cost, header, null, null, null, null, additional, null);
		return true;
	    }

	    return base.handleClick(action);
	}

	private int[] onGetBypassCost()
	{
	    if(Target != null && StateDispatcher.instance.OnGetBypassCost != null)
	    {
		object outCost = null;
		// The handler fills outCost through the ref argument, which must then hold an int array or
		// the cast throws.
		StateDispatcher.instance.OnGetBypassCost(Target.GetInstanceID(), ref outCost);
		return (int[])outCost;
	    }

	    return CostUtils.createCosts(0);
	}

	protected virtual string QueryString
	{
	    get { return null; }
	}

	protected virtual string NoCashString
	{
	    get { return null; }
	}

	protected override bool UseBypassButton(string action)
	{
	    return action == ACTION_BYPASS;
	}

	protected override string getCost(string action)
	{
	    if(action == ACTION_BYPASS)
	    {
		int[] cost = onGetBypassCost();
		return cost[2].ToString();
	    }

	    return base.getCost(action);
	}

	protected override string getSprite(string name)
	{
	    if(name == ACTION_BYPASS)
		return "ic_Merit";

	    return base.getSprite(name);
	}

	protected override void Update()
	{
	    base.Update();

	    if(!m_closing)
	    {
		int[] cost = onGetBypassCost();

		// Reading the cost every frame keeps the shown price in step with the handler; a third
		// entry of 0 closes the menu instead of showing a free bypass.
		if(cost[2] == 0)
		    close();
		else
		    utils.NGUIUtils.setLabel(getButton(ACTION_BYPASS), "Label Cost", cost[2].ToString());
	    }
	}

	private void onBypassQueryResult(PopupLayer.EResult result, object data)
	{
	    if(result == PopupLayer.EResult.Yes)
	    {
		if(StateDispatcher.instance.OnBypass != null)
		{
		    StateDispatcher.instance.OnBypass(Target.GetInstanceID(), null);

		    // The upgrade event and hiding the Ghost child run only when a listener exists and the
		    // target is still registered with the object manager; saving happens either way once
		    // OnBypass has fired.
		    if(StateDispatcher.instance.OnTemplateUpgraded != null)
		    {
			ObjectManager.Entry entry = ObjectManager.instance.getEntry(Target.GetInstanceID());

			if(entry != null)
			{
			    StoredDataModule stored = entry.obj.GetComponent<StoredDataModule>();
			    StateDispatcher.instance.OnTemplateUpgraded(ObjectTemplate.Templates[stored.Template]);

			    Transform ghost = UnityUtils.getTransform(entry.obj, "Ghost");

			    if(ghost != null)
				ghost.gameObject.SetActive(false);
			}
		    }

		    UserSerialization.save();
		}
		close();
	    }
	}

	private void onBuyInfluenceQuery(bool success, object data)
	{
	    if(success)
		handleClick(ACTION_BYPASS);
	}
    }
}
