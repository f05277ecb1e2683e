/*
 * Shows one repair drone boost for sale on the mech repair screen, filling the base slot's display
 * properties from a boost template. A click checks whether the player can afford it. If so it asks
 * for confirmation, and if not it opens the resource purchase screen. A confirmed purchase goes
 * through Player.buy, whose success callback adds the boost, attaches it to this slot's mech,
 * saves the player and tells the screen. The locked flag blocks the purchase but not the base
 * click handling.
 */
using UnityEngine;
using settings;
using utils;
using Engine;

namespace world.ui.mechbay
{
	public class DroneRepairSlot : RepairSlot
	{
		private settings.BoostTemplate m_template;
		private int m_index;
		private bool m_locked;
		
		public DroneRepairSlot(Transform parent,
		                       settings.BoostTemplate template,
		                       string mechId,
		                       RepairMechController screen,
		                       bool locked,
		                       int index) 
			: base(parent, mechId, screen)
		{
			m_template = template;
			m_locked = locked;
			m_index = index;

			// Configure cost.
			Transform t = UnityUtils.getTransform(parent.gameObject, "Button Purchase");
			// The label's amount comes from CostUtils.nonZeroCost and both the label's resource
			// and the icon come from CostUtils.nonZeroIndex, so a template priced in one resource
			// shows that resource's amount and icon.
			int[] cost = template.Cost();
			NGUIUtils.setLabel(t.gameObject, "Label", TextUtils.getResourceString (CostUtils.nonZeroIndex(cost), (float)CostUtils.nonZeroCost(cost)));

			// Configure button resource icon.
			t = UnityUtils.getTransform(t.gameObject, "Sprite Resource");
			UnityUtils.setButtonResourceIcon(t.gameObject, CostUtils.nonZeroIndex(cost));
		}

		protected override string Header		{	get { return m_template.Name; }			}
		protected override string Duration		{	get { return TimeUtils.format(m_template.Duration); }	}
		protected override string Boost			{	
			get 
			{	
				// RepairBonus multiplies the repair time in getRepairTime, so the shown saving is
				// its complement: a bonus of 0.75 gives (1 - 0.75) * 100 = 25, shown through the
				// genericPercent string.
				string percent = Mathf.RoundToInt((1f - m_template.RepairBonus) * 100f).ToString();
				return Localizer.lookup("ui", "genericPercent", Localizer.sub("value", percent));
			}	
		}
		protected override float LUTIntensity	{	get { return m_template.LUTIntensity; }	}
		protected override float Percent		{	get { return m_template.RepairBonus; }	}
		protected override string Template		{ 	get { return m_template.Template; } 	}
		/// <summary>
		/// Index 0 gets the blue background and every other index gets gold.
		/// </summary>
		protected override string Texture		{	get { return (m_index == 0) ? "UI/Textures/RepairBackground_Blue" : "UI/Textures/RepairBackground_Gold"; } }
		protected override string BackgroundTemplate		{	get { return m_template.BackgroundTemplate; } }
		protected override string ShopTemplate	{	get { return m_template.ShopTemplate; }	}
		protected override int LUTIndex					{	get { return m_template.LUTIndex; }		}
		protected override float DisplayScale	{	get { return m_template.DisplayScale;	}	}
		
		protected override Vector3[] getPositions()
		{
			// There are three display positions: one centred and two mirrored at x = -85 and 85.
			// The rotations below mirror the same way in yaw (-145 and 145) and roll (10 and -10).
			return new Vector3[] { new Vector3(0f, 40f, 0f), new Vector3(-85f, 72f, 0f), new Vector3(85f, 72f, 0f) };
		}
		
		protected override Quaternion[] getRotations()	
		{ 
			return new Quaternion[] { Quaternion.Euler(30, -180f, 0f), Quaternion.Euler(30, -145f, 10f), Quaternion.Euler(30, 145f, -10f) }; 
		}
		
		protected override void onInfo()
		{	
			// Configure and show the item info callout popup.
			ObjectTemplateInfoLayer layer = new ObjectTemplateInfoLayer(m_template, true, null, NGUIUtils.LAYER_FOREGROUND, ((RepairMechController)m_screen).gameObject);
			layer.ZPosition = -150f;

			LayerManager.Current.addLayer(layer);	
		}
		
		// this is just and estimate because their has not been a user request for the repair time of the drones in the purchase screen
		// the cost screen calls getRepairTime() which calls the player home and does alot of other tabulations we don't need to show this information.
		protected override long getRepairTime()
		{
			// Example: a mech template repair time of 3600 with a RepairBonus of 0.75 gives 2700,
			// and the cast to long drops any fraction.
			Player player = Player.getPlayer (UserSerialization.ELocation.Home);
			Mech mech = player.MechData.getMech (m_mechId);

			float repairTime = mech.Template.RepairTime;
			repairTime *= m_template.RepairBonus;

			return (long)repairTime;
		}
		
		protected override void onClicked()
		{
			// The base click handling runs before the lock check, so a locked slot still gets it.
			base.onClicked();
			
			if(m_locked == true)
			{
				// locked.
				return;
			}
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			// Any result other than Success or NoCash ends the click with no further effect.
			Player.EBuyResult result = player.canBuy(m_template, true);
			
			if(result == Player.EBuyResult.Success)
			{
				PopupLayer layer = new PopupLayer(Localizer.lookup("notices", "boost_repairQuery"), PopupLayer.EType.YesNo, onBuyQuery);
				layer.Header = Localizer.lookup("notices", "boost_repairQueryHeader", Localizer.sub("value", m_template.Name));
				layer.Template = "inf01";
				layer.AdditionalCameras = MechBayController.Instance.additionalCameras();

				LayerManager.Current.addLayer(layer);
			}
			else if(result == Player.EBuyResult.NoCash)
			{
				// Show the buy more power cells screen.
				PurchaseResourcesController.Create(m_template.Cost(), Localizer.lookup("notices", "generic_notEnoughInfluence"), null, null, null, m_screen.getScreen());				
			}
		}
		
		private void onBuyQuery(PopupLayer.EResult result, object data)
		{
			if(result == PopupLayer.EResult.Yes)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);

				// The mech id goes with the purchase, and the rest of the work happens in
				// onBuyResult, only on success.
				player.buy(m_template, false, onBuyResult, null, false, m_mechId, MechBayController.Instance.Location);
			}
		}
		
		private void onBuyResult(Player.EBuyResult result, string itemId, object data)
		{
			if(result == Player.EBuyResult.Success)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				// The boost instance id returned by add is what links the mech to this boost, so
				// it must exist before setRepairBoostId. Auto repairs for that mech are then
				// updated, and the player is saved before the screen is told of the purchase.
				int id = player.Boosts.add(m_template.Id);
				player.MechData.setRepairBoostId(m_mechId, id);
                player.MechData.updateAutoRepairs(m_mechId, true);
				
				// Make sure the player's up to date and go from there.
				UserSerialization.savePlayerForCache();
				
                m_screen.dronePurchased();
				
				Engine.audio.AudioManager.Instance.queue ("hangarStartRepair", 0);

                RepairUtils.createRepairAllNotifications();
			}
		}	

		private void onBuyInfluenceComplete(bool success, object data)
		{
			if (success == true)
			{
				onClicked();
			}
		}
	}
}
