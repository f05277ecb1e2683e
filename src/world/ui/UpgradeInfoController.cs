/*
 * Drives the upgrade confirmation window for one object. At start it asks the home player whether
 * the template can be upgraded, works out the build time and an instant-upgrade price, and picks
 * button layouts, labels and colours from that result. A normal purchase goes through the player's
 * upgrade call, whose completion is routed to onUpgrade. An instant purchase spends the premium
 * price directly and then reuses onUpgrade with the instant flag set. Failures open follow-up
 * popups, and the resource-purchase callbacks refresh the stored buttons and retry the same click.
 * Target, Template and both callbacks must be set before Start runs, as UpgradeInfoLayer does.
 */
namespace world.ui
{
	public class UpgradeInfoController : UI.WindowInfoController
	{
		public UnityEngine.GameObject Target;
		public settings.ObjectTemplate Template;

		public UpgradeObjectController.OnEvent OnPreUpgrade;
		public UpgradeObjectController.OnEvent OnUpgrade;

		/// <summary>
		/// Result of the upgrade check, taken once in Start; canBuy and the properties read this
		/// snapshot rather than asking the player again.
		/// </summary>
		private Player.EBuyResult m_result;
		
		private UnityEngine.GameObject m_purchaseButton;
		private UnityEngine.GameObject m_bribePurchaseButton;
		private string m_buildTime;
		/// <summary>
		/// Instant-upgrade price, charged in the third resource slot as {0, 0, m_bribeCost}.
		/// </summary>
		private int m_bribeCost;

		protected override void Start()
		{
			m_result = Player.getPlayer(UserSerialization.ELocation.Home).canUpgrade(Template);
			int buildTime = Template.BuildTime;
			int bribeTime = settings.Settings.upgradeBribeCost(buildTime);
			int cashCost = settings.Settings.getPremiumAmountForResources(Template.UpgradeCost());
			// The instant price adds the time-based bribe to the premium equivalent of the normal
			// resource cost; e.g. a bribe of 30 for the build time plus 12 for the resources gives
			// 42.
			m_bribeCost = bribeTime + cashCost;
			
			m_buildTime = utils.TimeUtils.format(Template.BuildTime);
			
			// The fields above are filled first, so the overridden properties that read them
			// already have values when the base start-up runs.
			base.Start();
			
			UnityEngine.Transform timerPanel = utils.UnityUtils.getTransform(gameObject, "Timer");
			timerPanel.gameObject.SetActive(true);
			utils.NGUIUtils.setLabel(timerPanel.gameObject, "Label", m_buildTime);

			// When a tutorial pulse handler is registered, it is stopped with a null argument and
			// the dispatcher is told that idling has ended.
			if(tutorial.TutorialManager.OnStopPulsing != null)
			{
				tutorial.TutorialManager.OnStopPulsing(null);
				WorldDispatcher.instance.OnIdleEnded();
			}
		}

		protected override string PurchaseButton
		{
			get
			{
				// A cost that needs more than one resource switches to the alternate button
				// layouts by name.
				if(multipleResources())
					return "Button Purchase 2";

				return base.PurchaseButton;
			}
		}
		
		protected override string TwinPurchaseButton
		{
			get
			{
				if(multipleResources())
					return "2 Buttons 2";

				return base.TwinPurchaseButton;
			}
		}

		private bool multipleResources()
		{
			int numCosts = utils.CostUtils.numCosts(Template.UpgradeCost());
			return numCosts > 1;
		}

		private bool canBuy()
		{
			// Only the two command requirements block buying; any other result, including NoCash,
			// still counts as buyable, so the click can lead on to a resource purchase.
			return m_result != Player.EBuyResult.NoCommandShipLevel && m_result != Player.EBuyResult.NoCommandRank;
		}

		protected override void updatePurchaseButton(UnityEngine.GameObject button)
		{
			// Kept so that the resource-purchase callbacks can refresh this same button later.
			m_purchaseButton = button;
			
			utils.CostUtils.updatePurchaseButton(button, Template.UpgradeCost(), true);
		}

		protected override void updateBribeButton (UnityEngine.GameObject button)
		{
			m_bribePurchaseButton = button;
			base.updateBribeButton (button);
		}

		protected override bool ShowPurchaseButton
		{
			// With a zero instant price, or when a requirement blocks buying, a single purchase
			// button is shown instead of the twin pair.
			get { return !canBuy() || m_bribeCost == 0; }
		}

		protected override bool ShowTwinButton
		{
			get { return canBuy() && m_bribeCost > 0; }
		}

		protected override bool ShowBars
		{
			get { return true; }
		}

		protected override string TimerLabel
		{
			get { return m_buildTime; }
		}

        protected override string PurchaseButtonLabel
        {
            get
            {
                if(canBuy())
                    return Localizer.lookup("ui:objectUpgrade_buttonLabel");
                
                // Reached only when canBuy is false, so m_result is one of the two requirement
                // failures and the else branch covers NoCommandRank.
                string key = null;
                int value = 0;
                
                if(m_result == Player.EBuyResult.NoCommandShipLevel)
                {
                    key = "objectUpgrade_requiredCommandShipLevel";
                    value = Template.RequiredCommandShipLevel;
                }   
                else
                {
                    key = "objectUpgrade_requiredCommandRank";
                    value = Template.RequiredCommandRank;
                }
                
                return Localizer.lookup("ui", key, Localizer.sub("value", value.ToString()));
            }
        }

		protected override string BribeButtonHeader
		{
			get { return Localizer.lookup("ui:objectUpgrade_bribeHeader"); }
		}

		protected override UnityEngine.Color BribeButtonLabelColor {
			get {
				var player = Player.getPlayer(UserSerialization.ELocation.Home);
				// The price is tested in the same shape in which onBribeQuery spends it, so the
				// colour shows whether that spend would succeed.
				int[] cost = { 0, 0, m_bribeCost };
				bool canBuy = player.canBuy(cost) == Player.EBuyResult.Success;
				
				if(canBuy)
					return base.BribeButtonLabelColor;
				
				return utils.TextUtils.INVALID_COLOR;
			}
		}

		protected override string BribeButtonLabel
		{
			get { return m_bribeCost.ToString(); }
		}

		protected override UnityEngine.Color PurchaseButtonLabelColor
		{
			get { return canBuy() ? TextColor : utils.TextUtils.INVALID_COLOR; }
		}

		private void onPreUpgrade(string itemId, object data)
		{
			// A null data value is read as a non-instant upgrade.
			OnPreUpgrade.Invoke(Target, Template, data == null ? false : (bool)data);
		}

		private void onUpgrade(Player.EBuyResult result, string itemId, object data)
		{
			if(result == Player.EBuyResult.Success)
			{
				// On success the caller's callback runs before the window exits.
				OnUpgrade(Target, Template, data == null ? false : (bool)data);
				exit();
			}
			else
			{
				// Failure popups are raised only while this window is still open.
				if(!m_closed)
				{
					if(result == Player.EBuyResult.NoCash)
					{
						int[] cost = Template.UpgradeCost();
						string text = "notices:upgrade_noCash";
						PurchaseResourcesController.OnEvent onEvent = new PurchaseResourcesController.OnEvent(onPurchasedResources);
						string context = "structureUpgrade";
						UnityEngine.GameObject target = gameObject;
						System.Collections.Generic.List<UnityEngine.Camera> additionalCameras = new System.Collections.Generic.List<UnityEngine.Camera> {
							utils.NGUIUtils.UiCam
						};
						
						// The purchase screen reports back to onPurchasedResources, which retries
						// the normal upgrade.
						PurchaseResourcesController.Create(cost, text, onEvent, null, context, target, additionalCameras, null);
					}
					else if(result == Player.EBuyResult.NoCommandShipLevel)
					{
						string text = Localizer.lookup("notices", "upgrade_noCommandShipLevel");
						// Answering Yes leads to onNoCommandShipLevel.
						Engine.GenericPopupLayer layer = Engine.GenericPopupLayer.createShowMePopup(text, onNoCommandShipLevel);
						layer.Header = Localizer.lookup("notices", "upgrade_noCommandShipLevelHeader");
						layer.Icon = "ic_CommandShip";
						layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);

						Engine.LayerManager.Current.addLayer(layer);
					}
					else if(result == Player.EBuyResult.NoCommandRank)
					{
						string text = Localizer.lookup("notices", "upgrade_noCommandRank");
						Engine.GenericPopupLayer layer = Engine.GenericPopupLayer.createShowMePopup(text, onNoCommandRank);
						layer.Header = Localizer.lookup("notices", "buildmenu_noCommandRankHeader");
						layer.Icon = "ic_CommandRank";
						layer.Target = gameObject;
						layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);

						Engine.LayerManager.Current.addLayer(layer);
					}
				}
			}
		}

		private void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
		{
			onPopupClosed(Engine.PopupLayer.EResult.Ok, data);
			
			if(result == PurchaseResourcesController.EResult.Success)
			{
				// The button is refreshed with the cost before the purchase is retried.
				updatePurchaseButton(m_purchaseButton);
				OnPurchaseClick();
			}
		}

		private void onNoCommandRank(Engine.PopupLayer.EResult result, object data)
		{
			onPopupClosed(result, data);
			
			if(result == Engine.PopupLayer.EResult.Yes)
			{
				// Yes closes the window and hands over to the dispatcher's rank upgrade flow.
				exit();
				WorldDispatcher.instance.OnUpgradeRank();
			}
		}

		private void onNoCommandShipLevel(Engine.PopupLayer.EResult result, object data)
		{
			onPopupClosed(result, data);
			
			if(result == Engine.PopupLayer.EResult.Yes)
			{
				exit();
				UnityEngine.GameObject commandShipObj = Engine.ObjectManager.instance.getObject("MainHull", true);
				// All layers are cleared before the pan-to-structure layer is added, so that layer
				// is shown on its own.
				Engine.LayerManager.Current.removeAll();
				Engine.LayerManager.Current.addLayer(new world.tutorial.TutorialPanToStructure(commandShipObj));
			}
		}
		
		private void onPopupClosed(Engine.PopupLayer.EResult result, object data)
		{
			
		}

		protected override void OnPurchaseClick()
		{
			// Completion is routed to onUpgrade, which handles success and each failure popup.
			Player.getPlayer(UserSerialization.ELocation.Home).upgrade(Template, new Player.OnPreUpgrade(onPreUpgrade), new Player.OnBuyComplete(onUpgrade), null);
		}

		protected override void OnBribeClick()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			// Example: with a price of 42 and 30 held, the resource purchase opens; once it
			// succeeds, onPurchaseInfluenceClosed calls OnBribeClick again, which now reaches the
			// yes/no query.
			if(m_bribeCost > player.getResource(2))
			{
				int[] cost = { 0, 0, m_bribeCost };
				string onStep = "structureInstantUpgrade";
				UnityEngine.GameObject step = gameObject;
				var additionalCameras = new System.Collections.Generic.List<UnityEngine.Camera> { utils.NGUIUtils.UiCam };

				PurchaseResourcesController.Create(cost, string.Empty, null, null, onStep, step, additionalCameras, onPurchaseInfluenceClosed);
			}
			else
			{
				string text = Localizer.lookup("notices", "upgrade_instantQuery", Localizer.sub("value", m_bribeCost.ToString()));
				Engine.PopupLayer layer = new Engine.PopupLayer(text, Engine.PopupLayer.EType.YesNo, onBribeQuery);
				layer.Template = "inf01";
				layer.Header = Localizer.lookup("notices", "upgrade_instantQueryHeader");
				layer.Target = gameObject;
				layer.AdditionalCameras.Add(utils.NGUIUtils.UiCam);

				Engine.LayerManager.Current.addLayer(layer);
			}
		}

		private void onPurchaseInfluenceClosed(PurchaseResourcesController.EResult result, object test)
		{
			onPopupClosed(Engine.PopupLayer.EResult.Yes, test);
			
			if(result == PurchaseResourcesController.EResult.Success)
			{
				updatePurchaseButton(m_purchaseButton);
				// Both buttons are refreshed, because the purchase changes what the player holds.
				updateBribeButton(m_bribePurchaseButton);

				OnBribeClick();
			}
		}

		private void onBribeQuery(Engine.PopupLayer.EResult result, object test)
		{
			onPopupClosed(result, test);
			
			if(result == Engine.PopupLayer.EResult.Yes)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				int[] cost = { 0, 0, m_bribeCost };
				
				// Affordability is checked again on confirmation, since holdings may have changed
				// while the popup was open.
				if(player.canBuy(cost) == Player.EBuyResult.Success)
				{
					Player.EBuyResult upgradeResult = player.spend(cost, Player.EUpdateResourcesContext.UpgradeInstantly);
					// Passing true marks the upgrade as instant for the OnUpgrade callback.
					onUpgrade(upgradeResult, Template.Id, true);

					// Listeners hear about the upgraded template only after the spend has gone
					// through onUpgrade.
					if(units.states.StateDispatcher.instance.OnTemplateUpgraded != null)
						units.states.StateDispatcher.instance.OnTemplateUpgraded(Template);
				}
			}
		}
	}
}
