/*
 * Offers a plasma repair for one mech, taking its name, model and look from the plasmaRepair
 * template but using fixed prefab paths for the background and shop. The mech is fetched when the
 * slot is built and again on refresh. It is wrapped in a one-item list so the shared cost and
 * purchase helpers in CostUtils and RepairUtils can price and buy it as a group of one. A
 * successful purchase raises the widescreen repair event for that mech and closes the screen.
 */
using UnityEngine;
using utils;
using settings;
using Engine;
using UI;

namespace world.ui.mechbay
{
	public class PlasmaRepairSlot : RepairSlot
	{
		private Mech m_mech;
		private settings.ObjectTemplate m_template;
		
		public PlasmaRepairSlot(Transform parent,
		                        string mechId,
		                        RepairMechController screen)
			: base(parent, mechId, screen)
		{
			Player player = Player.getPlayer (UserSerialization.ELocation.Home);
			m_mech = player.MechData.getMech (m_mechId);
			m_template = ObjectTemplate.getTemplate("plasmaRepair");
		}
		
		protected override string Header	
		{	
			get 
			{ 
				return	m_template.Name;
			}	
		}
		
		public override void init ()
		{
			base.init ();

			// Update cost.
			int[] cost = onGetRepairCost();
			Transform t = UnityUtils.getTransform(m_parent.gameObject, "Sprite Resource");
			UnityUtils.setButtonResourceIcon(t.gameObject, CostUtils.nonZeroIndex(cost));
			updateRepairButton();
		}

		public override void refresh (string mechId)
		{
			base.refresh (mechId);

			Player player = Player.getPlayer (UserSerialization.ELocation.Home);
			// The mech is read again after base.refresh, so m_mech and the cost label follow
			// whatever m_mechId holds then.
			m_mech = player.MechData.getMech (m_mechId);
			
			updateRepairButton();
		}

		protected override void onClicked()
		{
			base.onClicked();
            // Unlike the repair-all slot, no query string is given here, and the screen object is
            // passed to the purchase helper.
            RepairUtils.buyRepairs(availableMechsForRepair(), null, onGetRepairCost, onDoneBuyRepair, m_screen.getScreen(), MechBayController.Instance.Location);
		}

		protected override long getRepairTime ()
		{
			Player player = Player.getPlayer (UserSerialization.ELocation.Home);
			Mech mech = player.MechData.getMech (m_mechId);
            // The time shown is the mech's repair time without any bonus, read fresh from player
            // data rather than from m_mech.
            return mech.nonBonusRepairTime();
		}


		
		protected override string Template		{	get { return m_template.Template; }	}
		protected override float DisplayScale	{	get { return m_template.DisplayScale;	}	}
		
		protected override string BackgroundTemplate { get { return "misc:Prefabs/RepairDroneBackground"; } }
		protected override string ShopTemplate	{	get { return "misc:Prefabs/AutoRepairDrone_01_Shop"; } }
		protected override int LUTIndex			{	get { return m_template.LUTIndex;	}		}
		protected override float LUTIntensity	{	get { return m_template.LUTIntensity;	}	}
		
		protected override void onInfo()
		{	
			LayerManager.Current.addLayer(new ObjectTemplateInfoLayer(m_template, true, null, NGUIUtils.LAYER_FOREGROUND, ((RepairMechController)m_screen).gameObject));			
		}
		
		/// <summary>
		/// A single centred display position, matched by the single rotation below.
		/// </summary>
		protected override Vector3[] getPositions()			{ return new Vector3[] { Vector3.up * 60.0f};		}
		
		protected override Quaternion[] getRotations()		{ return new Quaternion[] { Quaternion.Euler(30f, -180f, 0f) };	}

		private int[] onGetRepairCost()
		{
			return CostUtils.repairCosts (availableMechsForRepair ());
		}
		
		private void onDoneBuyRepair(bool success)
		{
			if(success)
			{
				// The event fires only when a handler is subscribed; the screen closes on any
				// success.
				if (UIDispatcher.Instance.OnWidescreenStartMechRepair != null)
				{
					UIDispatcher.Instance.OnWidescreenStartMechRepair(m_mech);
				}
				m_screen.close();
			}
		}		
		
		private System.Collections.Generic.List<Mech> availableMechsForRepair()
		{
			System.Collections.Generic.List<Mech> mechList = new System.Collections.Generic.List<Mech>();
			mechList.Add (m_mech);			
			
			return mechList;
		}		
		
		// Update the 'repair' button label for wallet amount available.
		private void updateRepairButton()
		{
			Transform t = UnityUtils.getTransform (m_parent.gameObject, "Button Purchase");
			int[] cost = onGetRepairCost();
			NGUIUtils.setLabel(t.gameObject, "Label", TextUtils.getResourceString (CostUtils.nonZeroIndex(cost), (float)CostUtils.nonZeroCost(cost)));
		}
	}
}
