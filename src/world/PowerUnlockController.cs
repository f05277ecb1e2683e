using UnityEngine;

using Engine;
using settings;
using utils;
using world.ui;

namespace world
{
	/// <summary>
	/// The info screen of a support power that the player may unlock: its name, description and
	/// an unlock button, live only when the power is available to the player (command rank), the
	/// support structure stands, a slot is free and the power is not owned yet. Unlocking buys the
	/// power; OnUnlock hears whether it went through, OnUnlockClose the screen closing.
	/// </summary>
	public class PowerUnlockController : MonoBehaviour
	{
		public delegate void OnUnlockEvent(bool success);
		public delegate void OnCloseEvent();

		public PowerTemplate Template;

		/// <summary>
		/// The screen object this controller runs; destroyed on close.
		/// </summary>
		public GameObject Screen;

		/// <summary>
		/// The screen below, the target of the popups opened from this one.
		/// </summary>
		public GameObject ScreenTarget;

		public OnUnlockEvent OnUnlock;
		public OnCloseEvent OnUnlockClose;

		public bool Owned;
		public bool Available;
		public bool HaveStructure;
		public bool SlotAvailable;

		void Start()
		{
			NGUIUtils.setLabel(Screen, "Label Header", Template.Name);
			NGUIUtils.setLabel(Screen, "Label Description", Template.Desc);
			NGUIUtils.setLabel(Screen, "Label Button", Localizer.lookup("ui", Owned ? "power_owned" : "power_unlock"));

			NGUIUtils.setEnabled(Screen, "Button Unlock", CanUnlock);
			NGUIUtils.setClick(Screen, "Button Unlock", onUnlockClicked);
			NGUIUtils.setClick(Screen, "Button Close", close);
		}

		/// <summary>
		/// True when every condition of the unlock holds.
		/// </summary>
		private bool CanUnlock
		{
			get { return !Owned && Available && HaveStructure && SlotAvailable; }
		}

		private void onUnlockClicked()
		{
			if (!CanUnlock)
			{
				return;
			}

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int[] cost = Template.Cost();
			Player.EBuyResult result = player.canBuy(cost);
			if (result == Player.EBuyResult.Success)
			{
				player.buy(Template, false, onBuyComplete, null);
			}
			else if (result == Player.EBuyResult.NoCash)
			{
				PurchaseResourcesController.Create(cost, Localizer.lookup("notices", "generic_notEnoughResources"), null, null, "powerUnlock", ScreenTarget);
			}
		}

		private void onBuyComplete(Player.EBuyResult result, string id, object data)
		{
			bool success = result == Player.EBuyResult.Success;
			if (success)
			{
				Owned = true;
				NGUIUtils.setEnabled(Screen, "Button Unlock", false);
			}
			if (OnUnlock != null)
			{
				OnUnlock(success);
			}
			if (success)
			{
				close();
			}
		}

		private void close()
		{
			GameObject.Destroy(Screen != null ? Screen : gameObject);
			if (OnUnlockClose != null)
			{
				OnUnlockClose();
			}
		}
	}
}
