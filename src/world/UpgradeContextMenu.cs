/*
 * A bypass menu for a structure in the middle of an upgrade, with upgrade-specific query, no-cash
 * and bypass label strings. It subscribes to the state dispatcher's upgraded event in Start and
 * unsubscribes in OnDestroy. When that event fires, whatever its id, the menu closes itself. After
 * a short callback delay it then sends OnLayerClick to the structure it was showing.
 */
using System.Collections.Generic;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;

namespace world
{
	public class UpgradeContextMenu : BypassContextMenu
	{
		public UpgradeContextMenu()
		{
		}

		protected override string[] getOptions()
		{
			return new string[]{ACTION_INFO, ACTION_MOVE, ACTION_SELL, ACTION_BYPASS};
		}

		protected override void Start()
		{
			base.Start ();
			units.states.StateDispatcher.instance.OnUpgraded += onUpgraded;
		}

		protected override void OnDestroy ()
		{
			units.states.StateDispatcher.instance.OnUpgraded -= onUpgraded;
			base.OnDestroy ();
		}

		protected override string QueryString
		{
			get{return "notices:upgrade_bypassQuery";}
		}
		protected override string NoCashString
		{
			get{return "notices:upgrade_bypassNoCash";}
		}
		protected override string getLabel(string action)
		{
			if(action == ACTION_BYPASS)
				return Localizer.lookup("ui:upgradeBypass", null);
			return base.getLabel(action);
		}

		private void onUpgraded(int id, object data)
		{
			// Target is passed as callback data so the delayed click still reaches that object
			// after close has run.
			Engine.ProcessManager.instance.addCallback(0.01f, onClickTarget, Target);
			close();
		}
		private void onClickTarget(object data)
		{
			GameObject target = data as GameObject;
			if(target != null)
				target.SendMessage("OnLayerClick", SendMessageOptions.DontRequireReceiver);
		}
	}
}
