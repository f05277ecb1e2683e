/*
 * Serves as the hub screen of the mech bay. Its four buttons open the customize, research, loadout
 * and market bays, with localized labels and a "!" badge on Loadout when there is component news.
 * The buttons are disabled by the tutorial state, the tier screen and the command rank. update
 * turns a pending starting template or StartingType into a simulated button click. slotUpdated
 * switches to the empty or hangar bay when such a slot is selected.
 */
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	public class MainBay : WorldBay
	{
		protected bool m_doneUpdate;
		
		protected bool m_instaBribe;
		
		public MainBay(MechBayController controller) : base(controller)
		{
			NGUIUtils.setClick(m_mechBay.Screen, "Button Customize", onCustomize);
			NGUIUtils.setClick(m_mechBay.Screen, "Button Research", onResearch);
			NGUIUtils.setClick(m_mechBay.Screen, "Button Loadout", onLoadout);
			NGUIUtils.setClick(m_mechBay.Screen, "Button Market", onMarket);
			
			NGUIUtils.setLabel(utils.UnityUtils.getTransform(m_mechBay.Screen, "Button Customize").gameObject, "Label", Localizer.lookup("ui", "hangar_customize"));
			NGUIUtils.setLabel(utils.UnityUtils.getTransform(m_mechBay.Screen, "Button Research").gameObject, "Label", Localizer.lookup("ui", "hangar_research"));
			NGUIUtils.setLabel(utils.UnityUtils.getTransform(m_mechBay.Screen, "Button Loadout").gameObject, "Label", Localizer.lookup("ui", "hangar_loadout"));
			NGUIUtils.setLabel(utils.UnityUtils.getTransform(m_mechBay.Screen, "Button Market").gameObject, "Label", Localizer.lookup("ui", "hangar_market"));
			var loadoutButton = utils.UnityUtils.getTransform(m_mechBay.Screen, "Button Loadout");
			// The badge shows "!" when the total is above zero and is cleared with null otherwise.
			NGUIUtils.SetBadge(loadoutButton.gameObject, "Badge", getNoteworthyComponentCount() > 0 ? "!" : null);

			updateMarketButton();
			updateLoadoutButton();
			updateUpgradeButton();
		}

		/// <summary>
		/// Example: with two available mechs having 1 and 0 new inventory items and 2 and 1 new rig
		/// components, the count is 4.
		/// </summary>
		private int getNoteworthyComponentCount()
		{
			var p = Player.getPlayer();
			var mechs = p.MechData.getAvailableMechs(true, true);
			int count = 0;
			foreach(Mech m in mechs)
			{
				count += p.NewsData.getCount(NewsCategory.NewInventoryItem, m);
				count += p.NewsData.getCount(NewsCategory.NewRigComponent, m);
			}
			return count;
		}
		
		public override void dispose(Bay bay)
		{
			// The same handlers are unregistered by passing false, so a later bay does not fire
			// them.
			NGUIUtils.setClick(m_mechBay.Screen, "Button Customize", onCustomize, false);
			NGUIUtils.setClick(m_mechBay.Screen, "Button Research", onResearch, false);
			NGUIUtils.setClick(m_mechBay.Screen, "Button Loadout", onLoadout, false);
			NGUIUtils.setClick(m_mechBay.Screen, "Button Market", onMarket, false);
			base.dispose(bay);
		}
		
		private void onCustomize()
		{
			setCurrentBay(new CustomizeBay(m_mechBay));
		}
		
		private void onResearch()
		{
			GridSlot gridSlot = m_mechBay.MechGrid.currentSlot();
			setCurrentBay(new ResearchBay(m_mechBay, (gridSlot as MechGridSlot).Mech));
		}
		
		private void onLoadout()
		{
			// Opens the Loadout topic with inventory on, no starting template, and centering on
			// the rig.
			setCurrentBay(new LoadoutBay(m_mechBay, ComponentList.Topic.Loadout, true, null, true));
		}
		
		private void onMarket()
		{
			setCurrentBay(MarketBay.Create(m_mechBay));
		}
		
		public override void slotUpdated()
		{
			base.slotUpdated();
			GridSlot gridSlot = m_mechBay.MechGrid.currentSlot();
			// An EmptySlot leads to EmptyBay and a HangarSlot to HangarBay; any other slot keeps
			// this bay.
			if(gridSlot is EmptySlot)
			{
				setCurrentBay(new EmptyBay(m_mechBay));
			}
			else if(gridSlot is HangarSlot)
			{
				setCurrentBay(HangarBay.Create(m_mechBay));
			}
			updateMarketButton();
		}
		
		public override void update (float time)
		{
			// While a request is pending, every update re-sends OnClick, and base.update and
			// m_doneUpdate are skipped. The request is cleared when LoadoutBay is disposed without
			// the mech bay closing.
			if(m_mechBay.StartingObjectTemplate != null)
			{
				GameObject button = null;
				settings.ComponentTemplate componentTemplate = m_mechBay.StartingObjectTemplate as settings.ComponentTemplate;
				// If no owned mech can use the template, the player goes to the market; otherwise
				// to the loadout.
				if(hasMech(componentTemplate) == false)
				{
					button = utils.UnityUtils.getTransform(m_screen, "Button Market").gameObject;
				}
				else
				{
					button = utils.UnityUtils.getTransform(m_screen, "Button Loadout").gameObject;
				}
				button.SendMessage("OnClick");
			}
			else if(LoadoutBay.StartingType != null)
			{
				GameObject button = utils.UnityUtils.getTransform(m_screen, "Button Loadout").gameObject;
				button.SendMessage("OnClick");
			}
			else
			{
				base.update(time);
				m_doneUpdate = true;
			}
		}
		
		protected override void onBackButton(object data)
		{
			m_mechBay.close();
		}
		
		private bool hasMech(settings.ComponentTemplate componentTemplate)
		{
			Player p = Player.getPlayer();
			// A null LimitUse means any mech may use the template. An empty list returns false.
			if (componentTemplate.LimitUse == null) 
			{
				return true;
			}
			foreach (string limitUse in componentTemplate.LimitUse) 
			{
				settings.MechTemplate t = settings.MechTemplate.getTemplate(limitUse);
				if (p.MechData.hasMech(t)) 
				{
					return true;
				}
			}
			return false;
		}
		
		private void updateLoadoutButton()
		{
			Player player = Player.getPlayer();
			bool loadout = true;
			// Until the OPEN_COMPONENT tutorial phase is done, both Loadout and Customize are
			// disabled.
			if(!player.TutorialData.isDone((int)TutorialEnums.EPhase.OPEN_COMPONENT)) loadout = false;
			
			if(!loadout)
			{
				GameObject button = utils.UnityUtils.getTransform(m_screen, "Button Loadout").gameObject;
				
				disableButton(button);
				
				button = utils.UnityUtils.getTransform(m_screen, "Button Customize").gameObject;
				
				disableButton(button);
			}
		}
		
		private void updateUpgradeButton()
		{
			if(TierScreenController.isEnabled() == false)
			{
				GameObject button = utils.UnityUtils.getTransform(m_screen, "Button Research").gameObject;
				
				disableButton(button);
			}
		}
		
		private void disableButton(GameObject button)
		{
			// Each UIButton on the object is disabled and its sprites tinted with its
			// disabledColor; the click handlers stay registered.
			UIButton[] buttons = button.GetComponents<UIButton>();
			
			foreach(UIButton component in buttons)
			{
				component.isEnabled = false;
				UISprite[] sprites = component.gameObject.GetComponents<UISprite>();
				foreach(UISprite sprite in sprites)
				{
					sprite.color = component.disabledColor;
				}
			}
		}
		
		private void updateMarketButton()
		{
			// We probably already left this screen
			if(m_screen == null)
			{
				return;
			}
			
			Player p = Player.getPlayer();
			// The market stays disabled until the tutorial opens it and the rank reaches 3; rank 2
			// is still locked.
			if(!p.TutorialData.isMarketOpen() 
			   || p.CommandRank < 3)
			{
				var marketButton = utils.UnityUtils.getTransform(m_screen, "Button Market");
				if(marketButton != null)
				{
					disableButton(marketButton.gameObject);
				}
			}
		}
	}
}
