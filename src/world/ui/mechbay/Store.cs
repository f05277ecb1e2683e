/*
 * Lists the components a mech may buy for one slot type and runs the purchase flow. addComponents
 * records the mech, type, slot level and equipped item, then filters black market items and then
 * every template through addComponent. execute ignores smuggler-only and hidden items, sends
 * certificate-locked ones to a popup, and otherwise buys them. A purchase goes through canBuy, a
 * confirmation popup, buy and onBuyComplete, which adds the item to the inventory and may equip
 * it. A shortage of cash opens resource buying, and a successful purchase there retries the same
 * item.
 */
using System.Collections.Generic;
using UnityEngine;
using settings;
using units;
using world.ui.mechbay;

namespace world.ui.mechbay
{
	public class Store : Storage
	{
		/// <summary>
		/// Carries the purchase through popup callbacks, which receive it as plain object data.
		/// </summary>
		private class PurchaseData
		{
			public ComponentTemplate Template;
			
			public Engine.PopupLayer.EResult QueryResult;
			
			public Mech Mech;
			
			public MechBayController Controller;
		}
		
		private List<metaMap.MetaData.BlackMarketItem> m_blackMarketItems;
		
		private Mech m_mech;
		
		private ComponentTemplate m_equipped;
		
		private string m_type;
		
		private int m_mechSlotLevel;
		
		private bool m_isDev;
		
		public Store(GameObject stats, LoadoutBay bay) : base(stats, bay)
		{
			// Equipping from this list is not offered, so the button is hidden when a stats panel
			// exists.
			if(stats != null)
			{
				var equipButton = utils.UnityUtils.getTransform(stats, "Button Equip").gameObject;
				
				equipButton.SetActive(false);
			}
		}
		
		public override string getButtonLabel(int index, ComponentTemplate template, Mech mech)
		{
			return string.Empty;
		}
		
		public override int[] getCost(ComponentTemplate template)
		{
			return template.Cost();
		}
		
		public override int getRequiredXP(ComponentTemplate template)
		{
			return template.RequiredXP;
		}
		
		protected override void addComponents(Mech mech, string type, bool showMore)
		{
			Player p = Player.getPlayer();
			m_mech = mech;
			m_type = type;
			// DevOnly templates are listed only when this equals the development environment.
			m_isDev = net.CYTATEC.instance.getEnvironment() == net.CYTATEC.ENV_DEVELOPMENT;
			m_mechSlotLevel = p.MechData.getComponentSlotLevel(mech.Id, Player.getComponentTypeIndex(type));
			Dictionary<string, ComponentTemplate> loadout = p.getMechLoadout(mech, false, false);
			m_equipped = null;
			// If nothing is equipped in the slot, TryGetValue leaves m_equipped null and no
			// template is skipped as equipped.
			loadout.TryGetValue(type, out m_equipped);
			// Black market items are checked with allowBlackMarket true and the full catalog with
			// false; because valid requires BlackMarketOnly to equal that flag, black-market-only
			// templates come only from the first pass.
			addBlackMarketItems(showMore);
			foreach(KeyValuePair<string, ComponentTemplate> pair in ComponentTemplate.ComponentTemplates)
			{
				addComponent(pair.Value, false, showMore);
			}
		}
		
		private void addComponent(ComponentTemplate template, bool allowBlackMarket, bool showMore)
		{
			// The equipped template is left out of the list.
			if(template == m_equipped)
			{
				return;
			}
			else if(valid(template, allowBlackMarket) && valid(m_mech, m_type, template) && validLevel(template, showMore))
			{
				if(!template.DevOnly || m_isDev)
				{
					m_components.Add(template);
				}
			}
		}
		
		private void addBlackMarketItems(bool showMore)
		{
			metaMap.MetaData md = metaMap.MetaData.getMetaData();
			m_blackMarketItems = md.getAllBlackMarketItems();
			foreach(metaMap.MetaData.BlackMarketItem item in m_blackMarketItems)
			{
				addComponent(ComponentTemplate.ComponentTemplates[item.TemplateId], true, showMore);
			}
		}
		
		protected virtual bool valid(ComponentTemplate template, bool allowBlackMarket)
		{
			return template.BlackMarketOnly == allowBlackMarket && !template.SmugglerOnly && !template.Hidden;
		}
		
		/// <summary>
		/// Example at slot level 2: level 2 passes; level 1 passes only with showMore; level 3
		/// passes only if it has CertTypes and is not certificate-locked for this mech; level 4
		/// never passes. Black-market-only items skip the level check.
		/// </summary>
		private bool validLevel(ComponentTemplate template, bool showMore)
		{
			if(template.BlackMarketOnly == true)
			{
				return true;
			}
			if(template.RequiredSlotLevel == m_mechSlotLevel)
			{
				return true;
			}
			if(showMore && template.RequiredSlotLevel == m_mechSlotLevel - 1)
			{
				return true;
			}
			else if(template.RequiredSlotLevel == m_mechSlotLevel + 1 && template.CertTypes != null && template.isCertLocked(m_mech.Id) == false)
			{
				return true;
			}
			return false;
		}
		
		public override void execute(ComponentTemplate template, MechBayController controller)
		{
			Mech mech = controller.MechGrid.currentMechGridSlot().Mech;
			// Smuggler-only or hidden templates are silently ignored.
			if(template.SmugglerOnly || template.Hidden)
			{
				return;
			}
			else if(template.isCertLocked(mech.Id))
			{
				string certName = template.certName(mech.Template);
				Engine.PopupLayer layer;
				// In combat, a plain OK notice is shown. Outside combat, a show-me popup can lead
				// to research, carrying the template as certificate data.
				if(combat.CombatState.instance != null)
				{
					layer = new Engine.PopupLayer(Localizer.lookup("notices", "mechbay_componentNoCertificate",
					                              Localizer.sub("value", certName)), Engine.PopupLayer.EType.Ok);
				}
				else
				{
					LoadoutToResearchData data = new LoadoutToResearchData {
						ComponentTemplate = template, IsCertificate = true };
					layer = Engine.GenericPopupLayer.createShowMePopup(Localizer.lookup("notices", "mechbay_componentNoCertificate",
					                              Localizer.sub("value", certName)), onCertificateQueryResult, data);
				}
				layer.Icon = "ic_Certificate";
				layer.Header = Localizer.lookup("notices", "mechbay_componentNoCertificateHeader", null);
				layer.Target = controller.gameObject;
				Engine.LayerManager.Current.addLayer(layer);
			}
			else
			{
				PurchaseData data = new PurchaseData();
				data.Template = template;
				data.Mech = mech;
				data.Controller = controller;
				purchaseItem(data);
			}
		}
		
		private void purchaseItem(PurchaseData purchaseData)
		{
			Player p = Player.getPlayer();
			Player.EBuyResult r = p.canBuy(purchaseData.Template, false	);
			// Any result other than Success goes to displayBuyErrorPopup.
			if(r == Player.EBuyResult.Success)
			{
				var data = purchaseData.Template;
				Engine.PopupLayer.EType type = Engine.PopupLayer.EType.Purchase;
				Engine.PopupLayer.onResult result = onPurchaseQueryResult;
				var resultData = purchaseData;
				var cameras = new List<UnityEngine.Camera>();
				// The confirmation popup is given the UI and item cameras.
				cameras.Add(utils.NGUIUtils.UiCam);
				cameras.Add(utils.NGUIUtils.ItemCamera().camera);
				ConfirmPurchaseController.Create(data, type, null, result, resultData, cameras);
			}
			else
			{
				displayBuyErrorPopup(purchaseData.Template, r, purchaseData);
			}
		}
		
		private void onCertificateQueryResult(Engine.PopupLayer.EResult result, object data)
		{
			if(result == Engine.PopupLayer.EResult.Yes)
			{
				Mech mech = MechBayController.Instance.MechGrid.currentMechGridSlot().Mech;
				MechBayController.Instance.closeToResearchScreen(mech.Id, data as LoadoutToResearchData);
			}
		}
		
		private ComponentTemplate getNext(ComponentTemplate test)
		{
			ComponentTemplate next = null;
			int nextLevel = int.MaxValue;
			string family = test.Family == null ? test.Id : test.Family;
			foreach(KeyValuePair<string, ComponentTemplate> pair in ComponentTemplate.ComponentTemplates)
			{
				if(pair.Value.Type == test.Type && pair.Value.Family == family)
				{
					int diff = pair.Value.RequiredLevel - test.RequiredLevel;
					if(diff > 0 && diff < nextLevel)
					{
						nextLevel = diff;
						next = pair.Value;
					}
				}
			}
			return next;
		}
		
		private void onPurchaseQueryResult(Engine.PopupLayer.EResult result, object data)
		{
			PurchaseData d = data as PurchaseData;
			// Every answer except No buys, and the answer is stored so onBuyComplete can tell
			// whether to equip; No only refreshes the cost display.
			if(result != Engine.PopupLayer.EResult.No)
			{
				Player p = Player.getPlayer();
				d.QueryResult = result;
				p.buy(d.Template, false, onBuyComplete, d, false, null, MechBayController.Instance.Location);
			}
			else
			{
				setCost(d.Template);
			}
		}
		
		private void onBuyComplete(Player.EBuyResult buyResult, string itemId, object data)
		{
			if(buyResult == Player.EBuyResult.Success)
			{
				PurchaseData d = data as PurchaseData;
				Player p = Player.getPlayer();
				p.addToInventory(d.Template.Id, 1);
				Platform.Achievements.report();
				// The answer Three also equips the bought item: it sets the loadout, refreshes the
				// mech, plays a sound and sends the equip call.
				if(d.QueryResult == Engine.PopupLayer.EResult.Three)
				{
					int index = Player.getComponentTypeIndex(d.Template.Type);
					p.MechData.setLoadout(d.Mech.Id, index, d.Template.Id);
					d.Controller.updateMech(d.Mech);
					Engine.audio.AudioManager.Instance.queue("hangarEquipComponent");
					rpc.Mechs.equip(d.Mech.Id, d.Template.Id);
				}
				// If the template came from the black market, the first matching item's sector
				// records the purchase.
				foreach(var item in m_blackMarketItems)
				{
					if(item.TemplateId == d.Template.Id)
					{
						var metaData = metaMap.MetaData.getMetaData();
						metaData.purchase(item.SectorId, d.Template.Id);
						break;
					}
				}
				// The event may have no subscribers, so it is raised only when non-null.
				if(UI.UIDispatcher.Instance.OnMechLoadoutChanged != null)
				{
					UI.UIDispatcher.Instance.OnMechLoadoutChanged();
				}
				utils.StatsManager.shop("mech_bay", "purchase", itemId);
				setCost(d.Template);
				updateItemStates();
			}
			else
			{
				Logger.Crash("error when buying component");
			}
		}
		
		/// <summary>
		/// Does nothing here; onBuyComplete calls it after a successful buy so subclasses can
		/// refresh.
		/// </summary>
		protected virtual void updateItemStates()
		{
		
		}

		private void displayBuyErrorPopup(ComponentTemplate template, Player.EBuyResult buyResult, PurchaseData purchaseData)
		{
			// Only NoCash, NoBattlePoints, NoCap and NoBlackMarket show feedback; any other
			// failure shows nothing.
			if(buyResult == Player.EBuyResult.NoCash)
			{
				var cost = template.Cost();
				var label = "notices:mechbay_componentNoCash";
				var onClosed = new PurchaseResourcesController.OnEvent(onPurchaseResourcesClosed);
				var data = purchaseData;
				var actionAnalytics = "loadout";
				var backParent = MechBayController.Instance.gameObject;
				var cameras = new List<UnityEngine.Camera>();
				cameras.Add(utils.NGUIUtils.UiCam);
				cameras.Add(utils.NGUIUtils.ItemCamera().camera);
                // When resource buying closes, onPurchaseResourcesClosed retries with the same
                // PurchaseData, but only on Success.
                PurchaseResourcesController.Create(cost, label, onClosed, data, actionAnalytics, backParent, cameras, null);
			}
			else if(buyResult == Player.EBuyResult.NoBattlePoints)
			{
				utils.CostUtils.showNotEnoughBattlePointsPopup( null );
			}
			else if(buyResult == Player.EBuyResult.NoCap)
			{
				Engine.PopupLayer layer = new Engine.PopupLayer(Localizer.lookup("notices:mechbay_componentNoCap"), Engine.PopupLayer.EType.Ok);
				Engine.LayerManager.Current.addLayer(layer);
			}
			else if(buyResult == Player.EBuyResult.NoBlackMarket)
			{
				Engine.PopupLayer layer = new Engine.PopupLayer(Localizer.lookup("notices:mechbay_componentNoBlackMarket"), Engine.PopupLayer.EType.Ok);
				Engine.LayerManager.Current.addLayer(layer);
			}
		}
		
		private void onPurchaseResourcesClosed(PurchaseResourcesController.EResult result, object data)
		{
			if(result == PurchaseResourcesController.EResult.Success)
			{
				purchaseItem( data as PurchaseData );
			}
		}
	}
}
