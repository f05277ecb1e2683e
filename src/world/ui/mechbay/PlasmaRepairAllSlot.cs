/*
 * Offers one plasma repair that covers every mech the player reports as available for it, and
 * prices and times the whole group. The mech list is queried again on each use, so the cost label,
 * icon and purchase follow the current mechs rather than a list stored when the slot was built.
 */
using UnityEngine;
using utils;
using settings;
using Engine;
using UI;

namespace world.ui.mechbay
{
	public class PlasmaRepairAllSlot : RepairSlot
	{
		public PlasmaRepairAllSlot(Transform parent,
		                           string mechId,
		                           RepairMechController screen)
			: base(parent, mechId, screen)
		{
		}
		
		protected override string Header
		{ 
			get 
			{ 
				return	Localizer.lookup("ui", "mechRepair_panelAllHeader");
			} 
		}

		public override void init ()
		{
			base.init ();

			// Show update cost.
			int[] cost = onGetRepairAllCost();
			Transform t = UnityUtils.getTransform(m_parent.gameObject, "Sprite Resource");
			UnityUtils.setButtonResourceIcon(t.gameObject, CostUtils.nonZeroIndex(cost));
			updateRepairAllButton();
		}

		protected override void onClicked()
		{
			base.onClicked ();

			// The cost is passed as a delegate, so RepairUtils.buyRepairs works it out itself from
			// the same mech list.
			RepairUtils.buyRepairs(availableMechsForRepairAll(), "notices:mechbay_repairAllQuery", onGetRepairAllCost, onDoneBuyRepairAll, null, MechBayController.Instance.Location);
		}

		// the cost screen is calling this method - to show the missions repair time
		protected override long getRepairTime()
		{
			// Reports the longest single repair time: mechs with 1200 and 3000 give 3000, and no
			// mechs gives 0.
			long maxTime = 0;
			
			var mechList = availableMechsForRepairAll ();
			foreach (var mech in mechList)
			{
				maxTime = Mathf.Max(mech.Template.RepairTime, (int)maxTime);
			}
			return maxTime;
		}


		// Update the 'repair all' button label for wallet amount available.
		private void updateRepairAllButton()
		{
			Transform t = UnityUtils.getTransform (m_parent.gameObject, "Button Purchase");
			int[] cost = onGetRepairAllCost();
			NGUIUtils.setLabel(t.gameObject, "Label", TextUtils.getResourceString (CostUtils.nonZeroIndex(cost), (float)CostUtils.nonZeroCost(cost)));
		}

		// The cost to repair all. Used by delegates.
		private int[] onGetRepairAllCost()
		{
			return CostUtils.repairCosts(availableMechsForRepairAll());
		}
		
		// List of mechs to repair.
		private System.Collections.Generic.List<Mech> availableMechsForRepairAll()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player.getAvailableMechs(false, true);			
		}		

		// Delegate called when purchase is complete.
		private void onDoneBuyRepairAll(bool success)
		{
			if(success)
			{
                // Each mech in the list gets its own widescreen repair event, but only when a
                // handler is subscribed; the screen closes on any success.
                var mechs = availableMechsForRepairAll();
                if (UIDispatcher.Instance.OnWidescreenStartMechRepair != null)
                {
                    foreach (var m in mechs)
                    {
                        UIDispatcher.Instance.OnWidescreenStartMechRepair(m);
                    }
                }
			    m_screen.close();
			}
		}		
	}
}
