using Engine;
using settings;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// The bay while the next hangar to buy is centred: its panel shows the price and buys it.
	/// A bought hangar adds an empty slot to the grid.
	/// </summary>
	public class HangarBay : WorldBay
	{
		public static HangarBay Create(MechBayController controller)
		{
			return new HangarBay(controller);
		}

		public HangarBay(MechBayController controller) : base(controller)
		{
			init(controller);
		}

		protected override string ScreenName
		{
			get { return "Hangar"; }
		}

		protected virtual void init(MechBayController controller)
		{
			controller.showContextMenu(false);
			ObjectTemplate hangar = Settings.getCurrentHangar();
			if (hangar != null)
			{
				NGUIUtils.setLabel(m_screen, "Label Name", hangar.Name);
				Transform buy = UnityUtils.getTransform(m_screen, "Button Buy");
				UnityUtils.updateCostButton(buy.gameObject, hangar);
				NGUIUtils.setClick(buy.gameObject, onBuy, true);
			}
		}

		public override void dispose(Bay bay)
		{
			Transform buy = UnityUtils.getTransform(m_screen, "Button Buy");
			if (buy != null)
			{
				NGUIUtils.setClick(buy.gameObject, onBuy, false);
			}
			if (m_screen != m_mechBay.Screen)
			{
				m_screen.SetActive(false);
			}
			if (ShowsContextMenu(bay))
			{
				m_mechBay.showContextMenu(true);
			}
			base.dispose(bay);
		}

		/// <summary>
		/// The context menu of a mech comes back with a bay for a mech; the bays of the empty and
		/// the unbought slots keep it hidden (the next bay is built before this one is disposed).
		/// </summary>
		public static bool ShowsContextMenu(Bay bay)
		{
			return bay != null && !(bay is EmptyBay) && !(bay is HangarBay);
		}

		public override void slotUpdated()
		{
			base.slotUpdated();
			if (m_mechBay.MechGrid.currentSlot() is HangarSlot == false)
			{
				close(new MainBay(m_mechBay));
			}
		}

		protected override void back()
		{
			m_mechBay.close();
		}

		/// <summary>
		/// Leaves the hangar panel for bay.
		/// </summary>
		protected virtual void close(Bay bay)
		{
			UnityUtils.playAnimation(m_screen, "Hide", false);
			setCurrentBay(bay);
		}

		protected void onBuy()
		{
			ObjectTemplate hangar = Settings.getCurrentHangar();
			if (hangar == null)
			{
				return;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.buy(hangar, false, onBuyComplete, null);
		}

		private void onBuyComplete(Player.EBuyResult result, string id, object data)
		{
			if (result == Player.EBuyResult.Success)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				player.addToInventory(id, 1);
				Engine.audio.AudioManager.Instance.queue("hangarSlotPurchased", 0);
				StatsManager.shop("mech_bay", "purchase", id);

				MechGrid grid = m_mechBay.MechGrid;
				int slot = grid.currentSlotIndex();
				grid.addMissingMechs();
				grid.centerOn(slot, true, 0f);
				close(new MainBay(m_mechBay));
			}
			else if (result == Player.EBuyResult.NoCash)
			{
				ObjectTemplate hangar = ObjectTemplate.Templates[id];
				PurchaseResourcesController.Create(hangar.Cost(), "notices:buildmenu_noCash", onPurchasedResources, null, "hangar", MechBayController.Instance.gameObject, MechBayController.Instance.additionalCameras());
			}
			else if (result == Player.EBuyResult.PurchaseFailed)
			{
				LayerManager.Current.addLayer(new PopupLayer(Platform.PurchaseManager.lastTransactionFailureMessage, PopupLayer.EType.Ok));
			}
		}

		/// <summary>
		/// With the resources bought, the purchase is tried again.
		/// </summary>
		private void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			if (result == PurchaseResourcesController.EResult.Success && m_mechBay != null)
			{
				onBuy();
			}
		}
	}
}
