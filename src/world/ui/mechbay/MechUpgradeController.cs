/*
 * Drives the mech upgrade popup. Start finds the next template in the upgrade chain, records
 * whether the player lacks the command rank or mech level it needs, and shows the title and
 * upgrade time; the purchase button, label and colour reflect these. A click checks rank, level
 * and lifetime points in that order, then spends the cost. On success it records the start time,
 * tells the server, schedules a notification, reports through OnUpgrade and closes. When cash is
 * short it opens a resource purchase and retries the click after a successful buy.
 */
using System.Collections.Generic;
using UnityEngine;

using settings;
using rpc;

using Engine;
using Platform;
using utils;
using units;

namespace world.ui.mechbay
{
	public class MechUpgradeController : MechInfoController
	{
		public delegate void OnUpgradeEvent(Mech mech);

		override protected void Start()
		{
			string id = UpgradeMatrix.getNext(CurrentTemplate.Id);
			NextTemplate = MechTemplate.Templates[id];

			Desc = "\n\n" + CurrentTemplate.Desc;
			Info = string.Empty;

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// A rank below the next template's requirement blocks the purchase; otherwise the flag
			// keeps its default of true.
			if (player.CommandRank < NextTemplate.RequiredCommandRank)
			{
				m_canBuyCommandRank = false;
			}

			int currentUpgradeLevel = UpgradeMatrix.getLevel(this.Mech.Template.Id);
			int nextUpgradeLevel = UpgradeMatrix.getLevel(NextTemplate.Id);
			// Upgrades go one level at a time from the mech's own template: with the mech at level
			// 2 and the next template at level 4, m_requiredLevel becomes 3 and is shown as the
			// missing mech level.
			if (nextUpgradeLevel != currentUpgradeLevel + 1)
			{
				m_requiredLevel = nextUpgradeLevel - 1;
			}

			Title = Localizer.lookup("ui:mechUpgrade_title",
				new Dictionary<string, string>()
				{
					{ "value", CurrentTemplate.Name},
					{ "level", UpgradeMatrix.getLevel(NextTemplate.Id).ToString() }
				}
			);

			base.Start();
			// The Timer child shows how long the next upgrade takes, formatted from
			// NextTemplate.UpgradeTime.
			Transform t = UnityUtils.getTransform(gameObject, "Timer");
			t.gameObject.SetActive(true);

			string time = TimeUtils.format(NextTemplate.UpgradeTime);
			NGUIUtils.setLabel(t.gameObject, "Label", time);
		}

		protected override string PurchaseButton
		{
			get
			{
				// multipleResources returns true, so the two-resource button layouts are the ones
				// picked here.
				if (multipleResources())
				{
					return "Button Purchase 2";
				}
				return base.PurchaseButton;
			}
		}

		protected override string TwinPurchaseButton
		{
			get
			{
				if (multipleResources())
				{
					return "2 Buttons 2";
				}
				return base.TwinPurchaseButton;
			}
		}

		private bool multipleResources()
		{
			return true;
		}

		protected override void updatePurchaseButton(GameObject button)
		{
			m_purchaseButton = button;

			int resourceIndex = 1;

			int[] cost = NextTemplate.Cost();
			if (NextTemplate.RequiredXP != 0)
			{
				//dont show purple currency when Required XP is set
				cost[1] = 0;
			}

			// Non-zero costs fill the numbered Resource slots in order and zeros are skipped: cost
			// {100, 0, 50} puts index 0 in Resource 1 and index 2 in Resource 2. The loop stops
			// early when a slot is missing.
			for (int i = 0; i < 3; ++i)
			{
				if (cost[i] == 0)
				{
					continue;
				}

				Transform resource = UnityUtils.getTransform(button, "Resource " + resourceIndex);
				if (resource == null)
				{
					break;
				}

				TextUtils.setResourceLabel(resource.gameObject, cost, i, "Label");
				UnityUtils.setButtonResourceIcon(resource.gameObject, i);

				resourceIndex++;
			}

			//add lifetime pts req
			if (NextTemplate.RequiredXP != 0)
			{
				// Lifetime points take the next free slot after the costs. They are white when the
				// player's tier points reach RequiredXP and shown in the invalid colour otherwise.
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				Transform resource = UnityUtils.getTransform(button, "Resource " + resourceIndex);
				Color col = (player.Tier.Points >= NextTemplate.RequiredXP) ? Color.white : TextUtils.INVALID_COLOR;
				NGUIUtils.setLabel(resource.gameObject, "Label", TextUtils.getResourceString(-1, (float)NextTemplate.RequiredXP), col);
				UnityUtils.setButtonResourceIcon(resource.gameObject, -20);
			}
		}

		protected override bool ShowPurchaseButton
		{
			get
			{
				return true;
			}
		}

		protected override bool ShowBars
		{
			get
			{
				return true;
			}
		}

		protected override string PurchaseButtonLabel
		{
			get
			{
				// Command rank is reported ahead of mech level, in the same order as the checks in
				// OnPurchaseClick.
				if (m_canBuyCommandRank == false)
				{
					return Localizer.lookup("ui", "objectUpgrade_requiredCommandRank", Localizer.sub("value", NextTemplate.RequiredCommandRank.ToString()));
				}

				if (m_requiredLevel != 0)
				{
					return Localizer.lookup("ui", "researchScreen_requiredMechLevel", Localizer.sub("value", m_requiredLevel.ToString()));
				}

				return Localizer.lookup("ui:objectUpgrade_buttonLabel");
			}
		}

		protected override Color PurchaseButtonLabelColor
		{
			get
			{
				// The label is in the normal text colour only when neither blocker is set.
				return (m_canBuyCommandRank && m_requiredLevel == 0) ? TextColor : TextUtils.INVALID_COLOR;
			}
		}
		
		private void onBuyComplete(Player.EBuyResult result, string itemId, object data)
		{
			if (result == Player.EBuyResult.Success)
			{
				close();
			}
		}

		private void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			// The window was moved back when this purchase opened, so it is restored whatever the
			// result.
			if (m_window != null)
			{
				m_window.moveBack(false);
			}

			if (result == PurchaseResourcesController.EResult.Success)
			{
				// After a successful purchase the stored button is redrawn and the click is
				// replayed, so OnPurchaseClick tries to spend the cost again.
				updatePurchaseButton(m_purchaseButton);
				OnPurchaseClick();
			}
			else if (result == PurchaseResourcesController.EResult.Store)
			{
				close();
			}
		}

		protected override void OnPurchaseClick()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			if (m_canBuyCommandRank == false)
			{
				PopupLayer layer = new PopupLayer(Localizer.lookup("notices", "tierscreen_upgradeNoCommandRank"), PopupLayer.EType.Ok);
				layer.Target = this.gameObject;
				layer.Header = Localizer.lookup("notices", "tierscreen_upgradeNoCommandRankHeader");
				layer.Icon = "ic_Upgrade";
				layer.AdditionalCameras.Add(NGUIUtils.UiCam);
				layer.DisabledObjects.Add(GameObject.Find("WindowCamera"));
				LayerManager.Current.addLayer(layer);
				return;
			}
			else if (m_requiredLevel != 0)
			{
				PopupLayer layer = new PopupLayer(Localizer.lookup("notices", "tierscreen_upgradeNoRigLevel"), PopupLayer.EType.Ok);
				layer.Target = this.gameObject;
				layer.Header = Localizer.lookup("notices", "tierscreen_noRigLevelHeader");
				layer.Icon = "ic_Upgrade";
				layer.AdditionalCameras.Add(NGUIUtils.UiCam);
				layer.DisabledObjects.Add(GameObject.Find("WindowCamera"));
				LayerManager.Current.addLayer(layer);
				return;
			}
			else if(NextTemplate.RequiredXP != 0 && player.Tier.Points < NextTemplate.RequiredXP)
			{
				CostUtils.showNotEnoughBattlePointsPopup();
				return;
			}

			// Spending comes only after the rank, level and points checks pass. Lifetime points
			// are deducted separately, and only once the resource spend succeeds.
			Player.EBuyResult result = player.spend(NextTemplate.Cost(), Player.EUpdateResourcesContext.MechUpgrade);
			if (result == Player.EBuyResult.Success)
			{
				if(NextTemplate.RequiredXP != 0)
				{
					player.Tier.Points -= NextTemplate.RequiredXP;

					if(UI.UIDispatcher.Instance.OnUpdatePlayerUI != null)
					{
						UI.UIDispatcher.Instance.OnUpdatePlayerUI();
					}
				}

				// The same server time is stored locally and sent with startUpgrade, so both sides
				// start the upgrade from one value. The local notification is set to fire after
				// UpgradeTime.
				long time = TimeUtils.getServerTime();
				player.MechData.setUpgradeTime(this.Mech.Id, time);
				
				rpc.Mechs.startUpgrade(this.Mech.Id, player.resources(), player.Tier.Points, time, MechBayController.Instance.Location);

				NotificationsManager.ScheduleLocalNotification(Localizer.lookup("notifications", "MechUpgraded", Localizer.sub("value", this.Mech.Template.Name)), NextTemplate.UpgradeTime, NotificationsManager.getKey(12, this.Mech.Id, 0), false);

				StatsManager.shop("mech_bay", "purchase", NextTemplate.Id);

				OnUpgrade(player.MechData.getMech(this.Mech.Id));

				close();
			}
			else if (result == Player.EBuyResult.NoCash)
			{
				// Without enough cash the popup steps back and a resource purchase opens for the
				// full NextTemplate cost. onPurchasedResources then decides whether to retry or
				// close.
				m_window.moveBack(true);

				Transform foreground = UnityUtils.getTransform(UIRoot.list[0].gameObject, "UICamera Foreground");
				Transform windowCamera = UnityUtils.getTransform(UIRoot.list[0].gameObject, "WindowCamera");
				PurchaseResourcesController.Create(
					NextTemplate.Cost(), 
					"notices:mechbay_upgradeNoCash", 
					onPurchasedResources, 
					null,
					"rigUpgrade",
					null,
					new List<Camera>()
					{
						NGUIUtils.UiCam, 
						foreground.GetComponent<Camera>(), 
						windowCamera.GetComponent<Camera>()
					}
					,new List<GameObject>(){this.gameObject},
					-100f,
					null);
			}
		}

		void onPurchaseInfluenceClosed(PurchaseResourcesController.EResult result, object data)
		{
			// On a Store result this popup closes and the build menu opens for the first object
			// template whose Amounts entry at index 2 is non-zero.
			if (result == PurchaseResourcesController.EResult.Store)
			{
				close();

				//Purchase one of the influence capped objects
				foreach (var kvp in ObjectTemplate.Templates)
				{
					if (kvp.Value.Amounts != null && kvp.Value.Amounts[2] != 0)
					{
						WorldInstance.openBuildMenu(kvp.Value);
						break;
					}
				}
			}
		}

		/// <summary>
		/// These public fields are read in Start, so they must be set first;
		/// MechTemplateUpgradeLayer.getController assigns them right after adding the component.
		/// </summary>
		public MechTemplate CurrentTemplate;
		public MechTemplate NextTemplate;
		public OnUpgradeEvent OnUpgrade;
		public Mech Mech;

		GameObject m_purchaseButton;
		bool m_canBuyCommandRank = true;
		/// <summary>
		/// Zero means no mech level is missing; otherwise it holds the level the mech must reach
		/// first.
		/// </summary>
		int m_requiredLevel = 0;
	}
}
