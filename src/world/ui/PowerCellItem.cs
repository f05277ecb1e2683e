using UnityEngine;
using System.Collections.Generic;
using utils;
using Engine;
using UI;
using world.ui.mechbay;

namespace world.ui
{
	/// <summary>
	/// This controls the presentation of a single Power Cell item on the Power Cells store screen.
	/// These are positioned in a (initially empty) table and the number of these items required 
	/// determined by the number of cells template records available in the settings files.
	/// </summary>
	public class PowerCellItem
	{
		/// <summary>
		/// Shared by every item and never reset, so it keeps growing across store openings.
		/// </summary>
		private static float m_temporalOffset = 0;

		private settings.ObjectTemplate m_template;
		private PowerCellStoreController m_controller;

		/// <summary>
		/// Constructor for a single Power Cell item.
		/// </summary>
		/// <param name="parent">This is the presentation item for the set of buttons (e.g. "Power Cell Purchase Set 1").</param>
		/// <param name="template">This is the power cell record from the templates (e.g. "powerCellSmall").</param>
		/// <param name="controller">This is a reference to the controller that is presenting this item.</param>
		public PowerCellItem(GameObject parent, settings.ObjectTemplate template, PowerCellStoreController controller)
		{	
			m_template = template;
			m_controller = controller;
			
			// Hide unused button infos.
			Transform t = UnityUtils.getTransform(parent, "Button Info");
			t.gameObject.SetActive(false);
			t = UnityUtils.getTransform(parent, "Duration");
			t.gameObject.SetActive(false);
			
			// Configure the Power Cell bundle size label.
			NGUIUtils.setLabel(parent, "Label Header", template.Name);
			
			// Configure the Power Cell bundle size.
			t = UnityUtils.getTransform(parent, "Repair Time");
			NGUIUtils.setLabel(t.gameObject, "Label", Localizer.lookup("ui", "genericAmount", Localizer.sub("value", template.BundleSize.ToString())));
			t = UnityUtils.getTransform(t.gameObject, "Label Header");
			t.gameObject.SetActive(false);
			
			// Configure button resource icon.
			t = UnityUtils.getTransform(parent, "Sprite Resource");
			UnityUtils.setButtonResourceIcon(t.gameObject, 2);
			
			// Configure button for influence cost.
			t = UnityUtils.getTransform(parent, "Button Purchase");
			// Cost index 2 is the price shown, matching resource icon 2 set just above; the other
			// cost entries are not displayed.
			NGUIUtils.setLabel(t.gameObject, "Label", template.Cost()[2].ToString());
			
			// Create 3D Object frame.
			GameObject displayObject_Cell = UnityUtils.createDisplayObject(parent.transform, template.Template, template.DisplayScale);
			UnityUtils.SetLayer(displayObject_Cell, NGUIUtils.LAYER_UI_OBJECT);
			displayObject_Cell.transform.position = Vector3.zero;
			displayObject_Cell.transform.localPosition = new Vector3(0f, 60f, 0f);
			displayObject_Cell.transform.rotation = Quaternion.identity;
			displayObject_Cell.transform.localRotation = Quaternion.identity;
			displayObject_Cell.transform.localScale = (Vector3.one * 140);

			// Configure its internal internal shader.
			Transform anim = UnityUtils.getTransform (displayObject_Cell, "UIPowerCellFX");
			// Each new item adds 0.23641 before the value is used, so the shader animations of
			// neighbouring items start out of phase. The first item gets 0.23641, the second
			// 0.47282.
			anim.renderer.material.SetFloat("_TemporalOffset", m_temporalOffset += 0.23641f);
			
			// Set a callback when the button is clicked.
			NGUIUtils.setClick(parent, (onPurchase));
		}
		
		// This is called when the button is clicked on.
		void onPurchase()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// Only Success opens the confirmation and only NoCash opens the resource purchase
			// screen; any other result does nothing.
			Player.EBuyResult result = player.canBuy(m_template, true);
			
			if(result == Player.EBuyResult.Success)
			{
				PopupLayer layer = new PopupLayer(Localizer.lookup("notices", "boost_buyPowerCellsQuery"), PopupLayer.EType.YesNo, onBuyQuery);
				
				layer.Header = Localizer.lookup("notices", "boost_buyPowerCellsQueryHeader", Localizer.sub("value", m_template.Name));;
				layer.Template = "inf01";
				
				// Cameras.
				layer.AdditionalCameras = MechBayController.Instance.additionalCameras();
				layer.AdditionalCameras.Add(NGUIUtils.UiCam);
				layer.AdditionalCameras.Add(NGUIUtils.ItemCamera().camera);
				layer.DisplayObjectLayer = NGUIUtils.LAYER_FOREGROUND_OBJECT;

				LayerManager.Current.addLayer(layer);
			}
			else if(result == Player.EBuyResult.NoCash)
			{
				// Insufficient Influence, buy more.
				int[] costs = m_template.Cost();
				string warningOverride = Localizer.lookup("notices", "generic_notEnoughInfluence");

				var cameras = new List<Camera> ();
				cameras.Add (NGUIUtils.UiCam);
				cameras.Add (NGUIUtils.ItemCamera().camera);

				PurchaseResourcesController.Create (costs, warningOverride, null, null, null, null, cameras);
			}
		}
		
		void onBuyQuery(PopupLayer.EResult result, object data)
		{
			if(result == PopupLayer.EResult.Yes)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				// The purchase happens only after the player confirms with Yes.
				player.buy(m_template, false, onBuyResult, null, false, null, MechBayController.Instance.Location);
			}
		}
		
		void onBuyResult(Player.EBuyResult result, string itemId, object data)
		{
			if(result == Player.EBuyResult.Success)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);

				// Inventory grows by the bundle size only on a successful purchase. The player is
				// then saved and the store closes through cellsPurchased.
				player.addToInventory("powerCell", m_template.BundleSize);
				
				// Make sure the player's up to date and go from there.
				UserSerialization.savePlayerForCache();
				m_controller.cellsPurchased();
			}
		}

		private void onBuyInfluenceComplete(bool success, object data)
		{
			if (success == true)
			{
				onPurchase();
			}
		}
	}
}
