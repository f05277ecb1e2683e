/*
 * Builds and sells a bundle promotion. initPrefab finds the bundle named by the "bundleid" param,
 * and addBundle turns its items into priced rows and 3D previews and sums the charged price into
 * m_cost. The popup button checks hangar space and influence, then either asks for confirmation or
 * buys influence and retries. On confirmation, canPurchasePromo picks a structure placement,
 * buyPromo spends m_cost, and encashPromo grants the items through buyBundle and tells the server.
 * onPromoSuccess then refreshes promotions and opens the mech bay or places the structure.
 */
using System;
using System.Collections.Generic;
using Engine;
using Platform;
using UI;
using UnityEngine;
using utils;
using settings;

namespace world.ui
{
	public class InGameItemPromoIntroHandler : PromoIntroHandler
	{
		#region Classes, enumerations, constants & structures

        /// <summary>
        /// One row of the item table: a display name, a sprite name or the "powerCell" marker, and
        /// the item's listed value, which feeds only the shown total and discount.
        /// </summary>
        protected class ItemStats
        {
            public string Name;
            public string Icon;
            public int Cost;
        }
        #endregion
            #region Fields
		/// <summary>
		/// Item ids of the bundle, copied from its template in addBundle; buyBundle grants from
		/// this list, so initPrefab must have run before a purchase.
		/// </summary>
		protected List<string> m_items;
        /// <summary>
        /// Template of the bundle's last rig item, possibly upgraded by getMechTemplate; when
        /// non-null it selects the bundle title and, after purchase, opening the mech bay.
        /// </summary>
        private MechTemplate m_startingTemplate;
		/// <summary>
		/// Extra data sent with buy_promo; canPurchasePromo writes the placement id, x, z and
		/// timestamp into it.
		/// </summary>
		protected Dictionary<string, object> m_purchaseData;
        /// <summary>
        /// Where a bought structure is created; it is Vector3.zero until canPurchasePromo finds a
        /// clear area.
        /// </summary>
        private Vector3 m_placementPosition;

        /// <summary>
        /// Id of the last object item in the bundle, set by buyBundle; onPromoSuccess creates it as
        /// a home structure when no rig was bought.
        /// </summary>
        private string m_itemPurchased;
        /// <summary>
        /// Id returned by addNewMech for the last rig granted; it is handed to the mech bay.
        /// </summary>
        private string m_startingMechId;
        private int m_placementId;
        /// <summary>
        /// Influence charged for the bundle, summed only from the promotion's "slot_N", "rig_N" and
        /// "cost" params and never from the row values.
        /// </summary>
        protected int m_cost;
		#endregion

		#region Methods
		public InGameItemPromoIntroHandler():
			base()
		{
		}

		public override string getPrefab(Platform.Promotion promotion)
		{
			return "UI/Game/PromoRigChallengePopup";
		}

		public override void initPrefab(Platform.Promotion promotion, Transform promoTransform)
		{
            base.initPrefab(promotion, promoTransform);
            // The reset comes first because addBundle and its helpers only add to m_cost; without
            // it, a second call would add the price again.
            m_cost = 0;
            m_items = new List<string>();
            m_purchaseData = new Dictionary<string, object>();
            List<ItemStats> itemStats = new List<ItemStats>();

            string bundleId = promotion.getCustomParam("bundleid");
            // Without a bundleid nothing is added: m_cost stays 0 and every row the table loop
            // visits is hidden.
            if (bundleId != null)
            {
                foreach (BundleTemplate bundleTemplate in BundleTemplate.Templates)
                {
					// Every template with a matching id is added, not only the first.
					if(bundleTemplate.Id == bundleId)
					{
						addBundle(bundleTemplate, promoTransform, itemStats);

						Transform rootTransform = getRootTransform(promoTransform);
						NGUIUtils.setLabel(rootTransform.gameObject, "Label Header", bundleTemplate.Name);
						NGUIUtils.setLabel(rootTransform.gameObject, "Label Subheader", Localizer.lookup(bundleTemplate.Desc));
					}
                }
            }

            // A rig anywhere in the bundle selects the bundle title; otherwise the default title
            // is used.
            if (m_startingTemplate != null)
                NGUIUtils.setLabel(promoTransform.gameObject, "Label Title", Localizer.lookup("ui", "promo_bundleTitle"));
            else
                NGUIUtils.setLabel(promoTransform.gameObject, "Label Title", Localizer.lookup("ui", "promo_defaultBundleTitle"));

			Transform tmpTransform = UnityUtils.getTransform(promoTransform.gameObject, "Button Purchase");
			NGUIUtils.setLabel(tmpTransform.gameObject, "Label", m_cost.ToString());

			tmpTransform = UnityUtils.getTransform(promoTransform.gameObject, "Items");
			// Prefabs without an "Items" child skip the table, the total and the discount.
			if (tmpTransform != null)
            {
				Transform table = UnityUtils.getTransform(tmpTransform.gameObject, "Table");
				float total = 0;
				// The table's last child is left out of this loop. Rows past the item count are
				// hidden, so the prefab's row count caps how many items show.
				for (int i = 0; i < table.childCount - 1; ++i)
				{
					Transform row = table.GetChild(i);
					if (i < itemStats.Count)
					{
						addInflunceIcon(row.gameObject);
						// The "powerCell" marker gets the power cell icon instead of a sprite
						// name.
						if (itemStats[i].Icon == "powerCell")
						{
							UnityUtils.addPowerCellIcon(row, "Sprite Item");
						}
						else
						{
							Transform tempTransform = UnityUtils.getTransform(row.gameObject, "Sprite Item");
							UISprite sprite = tempTransform.GetComponent<UISprite>();
							sprite.spriteName = itemStats[i].Icon;
						}
                        NGUIUtils.setLabel(row.gameObject, "Label Item", itemStats[i].Name);
                        NGUIUtils.setLabel(row.gameObject, "Label Cost", itemStats[i].Cost.ToString());
						// The total adds the row values, which are independent of the charged
						// m_cost.
						total += itemStats[i].Cost;
					}
					else
					{
						row.gameObject.SetActive(false);
					}
				}

				Transform container = UnityUtils.getTransform(table.gameObject, "Container");
				NGUIUtils.setLabel(container.gameObject, "Label Cost", ((int)total).ToString());
				NGUIUtils.setLabel(container.gameObject, "Label Subheader", Localizer.lookup("ui", "promo_subHeader"));
				addInflunceIcon(container.gameObject);
				container = UnityUtils.getTransform(container.gameObject, "Button Purchase");
				addInflunceIcon(container.gameObject);

                // The shown discount is 1 - m_cost/total as a rounded percentage: m_cost 300 and a
                // total of 400 give 0.75, so the label shows 25.
                float discount = m_cost;
                discount /= total;

				container = UnityUtils.getTransform(promoTransform.gameObject, "Discount");
				NGUIUtils.setLabel(container.gameObject, "Label Percent", Localizer.lookup("ui", "promo_discount", Localizer.sub("value", Mathf.RoundToInt((1.0f - discount) * 100.0f).ToString())));

				// Reposition is called after rows are filled and hidden, so the layout reflects
				// them.
				UITable uiTable = table.GetComponent<UITable>();
				uiTable.Reposition();
			}
		}

		/// <summary>
		/// Returns the first child found among Rig, Container and Panel, in that order, or null
		/// when none exists.
		/// </summary>
		private Transform getRootTransform(Transform parent)
		{
			Transform rootTransform = UnityUtils.getTransform(parent.gameObject, "Rig");
			if (rootTransform == null)
			{
				rootTransform = UnityUtils.getTransform(parent.gameObject, "Container");
				if (rootTransform == null)
				{
					rootTransform = UnityUtils.getTransform(parent.gameObject, "Panel");
				}
			}
			return rootTransform;
		}

		/// <summary>
		/// Shows the "Sprite Cost" child of parent and puts the influence 3D icon on it in the
		/// parent's layer; that child must exist.
		/// </summary>
		protected void addInflunceIcon(GameObject parent)
		{
			Transform tmpTransform = UnityUtils.getTransform(parent, "Sprite Cost");
			tmpTransform.gameObject.SetActive(true);
			UIWidget widget = tmpTransform.GetComponent<UIWidget>();
			utils.UnityUtils.Set3DResourceIcon(widget, "Resources/Prefabs/UIInfluence", parent.layer);
		}

		/// <summary>
		/// Replaces m_items with the bundle's items and, for each item, appends ItemStats rows and
		/// adds price parts to m_cost. Item order matters, because component meshes are attached
		/// only to a rig created by an earlier item.
		/// </summary>
		protected virtual void addBundle(BundleTemplate bundleTemplate, Transform promoTransform, List<ItemStats> itemStats)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			m_items = new List<string>(bundleTemplate.Items);

			foreach (string item in m_items)
			{
				// The slot price comes from "slot_N", where N is the next slot: with 2 owned slots
				// it reads "slot_3", and nothing is added once N exceeds the hangar count.
				if (item == "NextHangarSlot")
				{
					int numSlots = player.ownedHangarSlots();
					++numSlots;
					if (numSlots <= Settings.Hangars.Length)
						addSlotCost(numSlots);
				}
			}

			GameObject hangarGlob = null;
			foreach (string item in m_items)
			{
				if (ComponentTemplate.ComponentTemplates.ContainsKey(item))
				{
					ComponentTemplate template = ComponentTemplate.ComponentTemplates[item];
					ItemStats itemStat = new ItemStats();
					itemStat.Name = (template.Type == "Custom") ? Localizer.lookup("ui", "promo_skin", Localizer.sub("value", template.Name)) : template.Name;
					itemStat.Cost = Settings.getPremiumAmountForResources(template.Cost());
					itemStat.Icon = "ic_Customize";
					itemStats.Add(itemStat);
					// hangarGlob is set only after a rig item, so components listed before the rig
					// get a row but no mesh.
					if (hangarGlob != null)
					{
						template.createMesh(hangarGlob, null, false, true);
					}
				}
				else if (MechTemplate.Templates.ContainsKey(item))
				{
					// This can be a higher template than item when the bundle adds rig upgrades.
					m_startingTemplate = getMechTemplate(bundleTemplate, item);
					Dictionary<string, string> param = new Dictionary<string, string>() {
						{"level", UpgradeMatrix.getLevel(m_startingTemplate.Id).ToString()},
						{"value", m_startingTemplate.Name}
					};
					ItemStats itemStat = new ItemStats();
					itemStat.Name = Localizer.lookup("ui", "promo_rigLevel", param);
					itemStat.Cost = getOriginalCost(m_startingTemplate);
					itemStat.Icon = "ic_Mech";
					itemStats.Add(itemStat);

					int componentUpgradeCost = getOriginalComponentSlotCost(m_startingTemplate);
					// A component upgrade row appears only when the bundle asks for upgrades and
					// the rig's level unlocks some cost.
					if (bundleTemplate.AddComponentUpgrades && componentUpgradeCost > 0)
					{
						itemStat = new ItemStats();
						itemStat.Name = Localizer.lookup("ui", "promo_componentUpgrades");
						itemStat.Cost = componentUpgradeCost;
						itemStat.Icon = "ic_Upgrade";
						itemStats.Add(itemStat);
					}
					// The rig's price is read from "rig_L", where L is its upgrade level.
					addRigCost(m_startingTemplate);
					hangarGlob = RigChallengeController.createRig(promoTransform.gameObject, m_startingTemplate);
				}
				else if (ObjectTemplate.Templates.ContainsKey(item))
				{
					ObjectTemplate template = ObjectTemplate.getTemplate(item);
					Transform rootTransform = getRootTransform(promoTransform);

					ItemStats itemStat = new ItemStats();
					itemStat.Name = template.Name;
					itemStat.Cost = CostUtils.nonZeroCost(template.Cost());
					itemStat.Icon = "ic_CommandShip";
                    itemStats.Add(itemStat);

					if (template is DeliveryPortObjectTemplate)
					{
						DeliveryPortObjectTemplate deliveryPortTemplate = template as DeliveryPortObjectTemplate;
						ObjectTemplate powerCellTemplate = ObjectTemplate.getTemplate(deliveryPortTemplate.Item);
						itemStat = new ItemStats();
						itemStat.Name = string.Empty;
						// The power cell row is the per-cell cost times the amount the delivery
						// port brings.
						itemStat.Cost = CostUtils.nonZeroCost(powerCellTemplate.Cost())* deliveryPortTemplate.Amount;
						itemStat.Icon = "powerCell";
						itemStats.Add(itemStat);
						Transform tmpTransform = UnityUtils.getTransform(rootTransform.gameObject, "Quad");
						UnityUtils.SetLUT(tmpTransform.gameObject, powerCellTemplate.LUTIndex);

					}
					// The preview is built at twice the template's display scale, then posed with
					// fixed offsets on the foreground layer.
					GameObject objGlob = UnityUtils.createDisplayObject(rootTransform, template.Template, template.DisplayScale * 2.0f);
					UnityUtils.SetLayer(objGlob, NGUIUtils.LAYER_FOREGROUND);

					objGlob.transform.localPosition = new Vector3(150, 0, -100);
					objGlob.transform.localRotation = Quaternion.Euler(-29.0f, 32.5f, -16.0f);
					UnityUtils.setMode(objGlob, "Pristine");
					UnityUtils.playAnimation(objGlob, "BuildMenu");
					template.buildMenu(objGlob);
					// Each object item adds the promotion's "cost" param, which must hold an
					// integer since int.Parse throws otherwise.
					m_cost += int.Parse(m_promotion.getCustomParam("cost"));
				}
                else if (item == "NextHangarSlot")
                {
                    // This branch only lists the next hangar, because its price was added by the
                    // first loop. The owned count serves as a zero-based index: with 2 owned slots
                    // it shows Settings.Hangars[2].
                    int numSlots = player.ownedHangarSlots();
                    if (numSlots < Settings.Hangars.Length)
                    {
                        string hangarId = Settings.Hangars[numSlots];
                        ObjectTemplate template = ObjectTemplate.getTemplate(hangarId);
                        ItemStats itemStat = new ItemStats();
                        itemStat.Name = Localizer.lookup("ui", "promo_hangarSlot");
                        itemStat.Cost = Settings.getPremiumAmountForResources(template.Cost());
                        itemStat.Icon = "ic_Add";
                        itemStats.Add(itemStat);
                    }
                }
			}
		}

        /// <summary>
        /// Adds the "slot_N" param to m_cost; an absent or empty param adds nothing.
        /// </summary>
        private void addSlotCost(int slot)
        {
            string cost = m_promotion.getCustomParam("slot_" + slot);
            if (!string.IsNullOrEmpty(cost))
            {
                m_cost += int.Parse(cost);
            }
        }

		/// <summary>
		/// Adds the "rig_L" param for the template's upgrade level to m_cost; an absent or empty
		/// param adds nothing.
		/// </summary>
		private void addRigCost(MechTemplate template)
		{
            int level = UpgradeMatrix.getLevel(template.Id);
            string cost = m_promotion.getCustomParam("rig_" + level);
            if (!string.IsNullOrEmpty(cost))
            {
				m_cost += int.Parse(cost);
			}
		}

		/// <summary>
		/// For each template from the upgrade chain's root up to template, sums its resource cost
		/// converted to premium plus the bribe for its upgrade time. The walk stops at template or
		/// when getNext returns the same id: for a chain A, B, C and template B it adds A and B.
		/// </summary>
		private int getOriginalCost(MechTemplate template)
		{
			int cost = 0;
            string rootId = UpgradeMatrix.getRoot(template.Id);
            while (true)
            {
                MechTemplate rootTemplate = MechTemplate.Templates[rootId];
                int resourceCost = Settings.getPremiumAmountForResources(rootTemplate.Cost());
                cost += resourceCost;

                int timeCostBribe = Settings.mechUpgradeBribeCosts(rootTemplate.UpgradeTime);
                cost += timeCostBribe;

                if (rootId == template.Id)
					break;

				string nextId = UpgradeMatrix.getNext(rootId);
				if (nextId == rootId)
					break;

                rootId = nextId;
            }
            return cost;
		}

		/// <summary>
		/// Default confirmation text; subclasses supply their own.
		/// </summary>
		protected virtual string PurchaseQueryPopupBody(int cost)
		{
			return Localizer.lookup("notices", "upgrade_promoBuyQuery", Localizer.sub("value", m_cost.ToString()));
		}

		protected virtual string PurchaseQueryPopupHeader
		{
			get {return Localizer.lookup("notices", "upgrade_promoBuyQueryHeader");}
		}

		/// <summary>
		/// Checks hangar space first, then influence. Enough influence leads to the confirmation
		/// popup, while too little opens an influence purchase for m_cost whose success calls this
		/// method again.
		/// </summary>
		protected override void onPopupButton()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			if (!haveSpaceForRig())
			{
				PopupLayer popupLayer = new PopupLayer(Localizer.lookup("notices", "rigPromo_noSpace"), PopupLayer.EType.Ok);
				popupLayer.Icon = "ic_Alert";
				popupLayer.Header = Localizer.lookup("notices", "rigPromo_noSpaceHeader");
				// Popups sit at ZPos -500 and render with the UI camera, plus the foreground
				// camera when an object named "UICamera Foreground" exists.
				popupLayer.AdditionalCameras.Add(NGUIUtils.UiCam);
				popupLayer.ZPos = -500.0f;
				GameObject fgCam = GameObject.Find("UICamera Foreground");
				if (fgCam != null)
				{
					popupLayer.AdditionalCameras.Add(fgCam.camera);
				}
				LayerManager.Current.addLayer(popupLayer);
			}
			else if (player.getResource(world.EResource.Influence) >= m_cost)
			{
				showQueryPopup();
			}
			else
			{
				int[] costs = CostUtils.createCosts(m_cost);
				List<Camera> additionalCameras = new List<Camera>();

				GameObject fgCam = GameObject.Find("UICamera Foreground");
				if (fgCam != null)
				{
					additionalCameras.Add(fgCam.camera);
				}

				PurchaseResourcesController.Create(costs, string.Empty, null, null, "promoItem",null, additionalCameras, new List<GameObject> {m_promoTransform.gameObject}, -500, onPurchaseInfluenceClosed);
            }
        }

		protected virtual void showQueryPopup()
		{
			// don't require influence so ask the user if they want to purchase bundle

			PopupLayer popupLayer = new PopupLayer(PurchaseQueryPopupBody(m_cost), PopupLayer.EType.YesNo, onPurchaseQuery);
			popupLayer.Template = "inf01";
			popupLayer.Header = PurchaseQueryPopupHeader;
			popupLayer.AdditionalCameras.Add(NGUIUtils.UiCam);
			popupLayer.ZPos = -500.0f;
			GameObject fgCam = GameObject.Find("UICamera Foreground");
			if (fgCam != null)
			{
				popupLayer.AdditionalCameras.Add(fgCam.camera);
			}
			LayerManager.Current.addLayer(popupLayer);
		}

		/// <summary>
		/// Returns false when the bundle holds a rig and the player's mechs already fill the slots.
		/// A bundle NextHangarSlot counts as one more slot while hangars remain: 3 mechs and 3
		/// slots fail, but with NextHangarSlot the count becomes 4 and passes. With no bundleid, no
		/// match or no rig item it returns true.
		/// </summary>
		private bool haveSpaceForRig()
		{
			string bundleId = m_promotion.getCustomParam("bundleid");
            if (bundleId != null)
            {
                foreach (BundleTemplate bundleTemplate in BundleTemplate.Templates)
                {
					if(bundleTemplate.Id == bundleId)
					{
						if (bundleTemplate.Items == null)
							continue;

						foreach (string item in bundleTemplate.Items)
						{
							if (MechTemplate.Templates.ContainsKey(item))
							{
								Player player = Player.getPlayer(UserSerialization.ELocation.Home);

						        int mechCount = player.MechData.totalMechs();
								int slotCount = player.ownedHangarSlots();
								if (System.Linq.Enumerable.Contains(bundleTemplate.Items, "NextHangarSlot") && slotCount < Settings.Hangars.Length)
									++slotCount;
								if (mechCount >= slotCount)
									return false;
							}
						}
                    }
                }
            }
			return true;
		}

		/// <summary>
		/// Resets the placement, then for each object item looks for clear ground near screen
		/// centre and records the placement in m_purchaseData. It returns false only when no clear
		/// area is found, and with several object items the last placement is kept.
		/// </summary>
		protected virtual bool canPurchasePromo()
		{
            m_placementPosition = Vector3.zero;
			string bundleId = m_promotion.getCustomParam("bundleid");
            if (bundleId != null)
            {
                foreach (BundleTemplate bundleTemplate in BundleTemplate.Templates)
                {
                    if (bundleTemplate.Id == bundleId)
                    {
                        // loop through items looking for an object template
                        foreach (string item in bundleTemplate.Items)
                        {
                            if (ObjectTemplate.Templates.ContainsKey(item))
                            {
                                ObjectTemplate objectTemplate = ObjectTemplate.getTemplate(item);

                                // place item close to center of screen if possible
                                Vector3 position = GroundUtils.getGroundPosition(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f));
                                position = GroundUtils.getClearAreaForBuild(position, objectTemplate, Quaternion.identity, objectTemplate.Size);

                                // if couldn't find any clear area to place, abort
                                if (position == Vector3.zero)
                                    return false;

                                // The id is reserved here so the server data and the structure
                                // built in onPromoSuccess share it.
                                m_placementId = ObjectManager.instance.nextId();
                                m_placementPosition = position;

                                // record data for server
                                m_purchaseData["id"] = m_placementId;
                                m_purchaseData["x"] = position.x;
                                m_purchaseData["z"] = position.z;
                                m_purchaseData["ts"] = TimeUtils.getServerTime();
                            }
                        }
                    }
                }
            }
            return true;
		}

		/// <summary>
		/// On Yes, influence and placement are checked again before buying; on No nothing happens.
		/// </summary>
		private void onPurchaseQuery(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				if (player.getResource(world.EResource.Influence) >= m_cost && canPurchasePromo())
				{
					buyPromo();
				}
			}
		}

		private void onPurchaseInfluenceClosed(PurchaseResourcesController.EResult result, object data)
		{
			if (result == PurchaseResourcesController.EResult.Success)
			{
				// full influence, try again
				onPopupButton();
			}
		}

		/// <summary>
		/// Items are granted only when spending m_cost succeeds.
		/// </summary>
		private void buyPromo()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Player.EBuyResult currencyResult = player.spend(utils.CostUtils.createCosts(m_cost), Player.EUpdateResourcesContext.Promo, m_promotion.id);
			if (currencyResult == Player.EBuyResult.Success)
			{
				encashPromo();
			}
		}

		/// <summary>
		/// Grants the bundle's items and tells the server of the promotion bought, with
		/// m_purchaseData (a receipt, a placement).
		/// </summary>
		protected void encashPromo()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			{
				string bundleId = m_promotion.getCustomParam("bundleid");
				if (bundleId != null)
				{
					// find the bundle
					foreach (BundleTemplate bundleTemplate in BundleTemplate.Templates)
					{
						if(bundleTemplate.Id == bundleId)
						{
							// Items are granted locally before the server call, and buy_promo
							// receives the player's resources after buyPromo's spend.
							buyBundle(player, bundleTemplate);
						}
                    }
                }

				net.ResponsePromise rpc = global::rpc.Player.buy_promo(m_promotion.id, player.resources(), m_purchaseData);
				rpc.onSuccess = onPromoSuccess;
				// The spinner stays until onPromoSuccess destroys it.
				GameObject popup = UI.Spinner.Create();
				utils.UnityUtils.SetLayer(popup, utils.NGUIUtils.LAYER_FOREGROUND);
			}
		}

		/// <summary>
		/// Runs after the server confirms. It clears the spinner, marks this promotion updated, and
		/// asks PromoManager to reload with overrides for the new influence balance and a
		/// "bundle_bought-" flag for this bundle. promoOnReady clears those overrides when
		/// PromoManager next signals ready.
		/// </summary>
		private void onPromoSuccess(object data)
		{
			UI.Spinner.Destroy();
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			// remove promo popup and close the layer
			string bundleId = m_promotion.getCustomParam("bundleid");
			UIDispatcher.Instance.OnPromosUpdated(m_promotion.id); // this tells main ui to remove this tab if this is a one time promo
			PromoManager.onReady += promoOnReady;

			Dictionary<string, object> overrideParams = new Dictionary<string, object>();
			overrideParams.Add("influence_balance", player.getResource(world.EResource.Influence));
			overrideParams.Add("bundle_bought-" + bundleId, 1);
			PromoManager.setOverideParams(overrideParams);
			PromoManager.retry();

			base.onPopupButton();

			// A bought rig takes priority: the mech bay opens on it, and no structure is created
			// here.
			if (m_startingTemplate != null)
			{
				world.ui.mechbay.MechBayController.StartingMechId = m_startingMechId;
				UIDispatcher.Instance.OnOpenMechbay();
			}
            else if(m_itemPurchased != null)
            {
                // The structure uses the id and position reserved by canPurchasePromo, and gets
                // the server time for its new-player init.
                GameObject deliveryPort = units.UnitFactory.CreateHomeStructure(m_itemPurchased, m_placementId, m_placementPosition, Quaternion.identity);
                deliveryPort.SendMessage("onNewPlayerInit", new string[] { TimeUtils.getServerTime().ToString() }, SendMessageOptions.DontRequireReceiver);
                WorldDispatcher.instance.OnSetStartingLayer();
            }
		}

		/// <summary>
		/// Runs once: it unsubscribes itself, drops the overrides and signals a general promo
		/// refresh with null.
		/// </summary>
		private void promoOnReady()
		{
			PromoManager.onReady -= promoOnReady;
			PromoManager.setOverideParams(null);
			if (UIDispatcher.Instance.OnPromosUpdated != null)
				UIDispatcher.Instance.OnPromosUpdated(null);
		}

		/// <summary>
		/// Grants m_items. A NextHangarSlot adds the current hangar to inventory, and the last
		/// object item is remembered for onPromoSuccess. Rigs are created with their default
		/// loadout plus any bundle components that fit, and leftover components go to inventory.
		/// </summary>
		private void buyBundle(Player player, BundleTemplate bundleTemplate)
		{
			Dictionary<string, List<string>> startingMechs = new Dictionary<string, List<string>>();
			List<string> startingRigs = new List<string>();

            foreach (string item in m_items)
            {
                if (item == "NextHangarSlot")
                {
                    ObjectTemplate hangarTemplate = Settings.getCurrentHangar();
                    if (hangarTemplate != null)
                        player.addToInventory(hangarTemplate.Id, 1);
                }
                else if (ObjectTemplate.Templates.ContainsKey(item))
                {
                    m_itemPurchased = item;
                }
            }

			// first pass for mechs
			foreach (string item in m_items)
			{
				if (MechTemplate.Templates.ContainsKey(item))
				{
					startingRigs.Add(item);
					startingMechs[item] = new List<string>();
					MechTemplate mechTemplate = MechTemplate.Templates[item];
					foreach (string loadoutItem in mechTemplate.Loadout)
					{
						startingMechs[item].Add(loadoutItem);
					}
				}
			}
			
			// second pass add items to loadout or add to inventory
			foreach (string item in m_items)
			{
				if (ComponentTemplate.ComponentTemplates.ContainsKey(item))
				{
					if (!addToLoadout(item, startingRigs, startingMechs))
						player.addToInventory(item, 1);
				}
			}

			foreach (string item in startingRigs)
			{
				MechTemplate mechTemplate = getMechTemplate(bundleTemplate, item);
				// The mech is created from the possibly upgraded template but with the loadout
				// gathered under the bundle item; m_startingMechId keeps the last one.
				m_startingMechId = player.addNewMech(mechTemplate.Id, startingMechs[item].ToArray());
				if (bundleTemplate.AddComponentUpgrades)
				{
					addComponentLevels(m_startingMechId, mechTemplate);
				}
			}

			Platform.Achievements.report();
		}

		/// <summary>
		/// With AddRigUpgrades the rig becomes the highest template the player's command rank
		/// allows; otherwise the item's own template is used.
		/// </summary>
		private MechTemplate getMechTemplate(BundleTemplate bundleTemplate, string item)
		{
			if (bundleTemplate.AddRigUpgrades)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				return MechTemplate.getHighestForCommandRank(item, player.CommandRank);
			}
			return MechTemplate.Templates[item];
		}

		/// <summary>
		/// Sums getOriginalSlotLevelCost over every loadout slot at the rig's upgrade level.
		/// </summary>
		private int getOriginalComponentSlotCost(MechTemplate mechTemplate)
		{
			int cost = 0;
			int level = UpgradeMatrix.getLevel(mechTemplate.Id);
			foreach (BalanceSettings.LoadoutSlot slot in BalanceSettings.LoadoutSlots)
			{
				cost += getOriginalSlotLevelCost(slot, level);
			}
			return cost;
		}

		/// <summary>
		/// Adds the bribe for unlocking the slot plus each level the mech level reaches, stopping
		/// at the first level it doesn't. For a slot needing level 2 with levels needing 3 and 6,
		/// mech level 4 gives the unlock bribe plus the first level's bribe; below level 2 the
		/// result is 0.
		/// </summary>
		private int getOriginalSlotLevelCost(BalanceSettings.LoadoutSlot slot, int mechLevel)
		{
			int cost = 0;
			if (mechLevel >= slot.RequiredMechLevel)
			{
				cost += Settings.mechUpgradeBribeCosts(slot.UpgradeTime);
				foreach (BalanceSettings.SlotLevel level in slot.Levels)
				{
					if (mechLevel < level.RequiredMechLevel)
						break;
					cost += Settings.mechUpgradeBribeCosts(level.UpgradeTime);
				}
			}
			return cost;
		}

		/// <summary>
		/// Raises each unlocked slot of the new mech to the highest level its rig level allows;
		/// locked slots, which return -1, are left as they are.
		/// </summary>
		private void addComponentLevels(string mechId, MechTemplate mechTemplate)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int mechLevel = UpgradeMatrix.getLevel(mechTemplate.Id);
			foreach (BalanceSettings.LoadoutSlot slot in BalanceSettings.LoadoutSlots)
			{
				int maxLevel = getMaxSlotLevel(slot, mechLevel);
				if (maxLevel > 0)
				{
					player.MechData.setComponentSlotLevel(mechId, Player.getComponentTypeIndex(slot.Name), maxLevel);
				}
			}
		}

		/// <summary>
		/// Returns -1 when the slot is locked. Otherwise it returns 1 plus the number of levels
		/// reached.
		/// </summary>
		private int getMaxSlotLevel(BalanceSettings.LoadoutSlot slot, int mechLevel)
		{
			if (mechLevel >= slot.RequiredMechLevel)
			{
				// With levels requiring 3, 5 and 7 and mech level 5, the count goes 1, 2, 3 and
				// stops at the third level, returning 3.
				int maxLevel = 1;
				foreach (BalanceSettings.SlotLevel level in slot.Levels)
				{
					if (mechLevel < level.RequiredMechLevel)
					{
						return maxLevel;
					}
					++maxLevel;
				}
				return maxLevel;
			}
			return -1;
		}

		/// <summary>
		/// Puts the component into the loadout of the first rig it fits and returns true; false
		/// means no rig takes it, and the caller sends it to inventory.
		/// </summary>
		private bool addToLoadout(string item, List<string> rigs, Dictionary<string, List<string>> loadout)
		{
			ComponentTemplate template = ComponentTemplate.ComponentTemplates[item];
			foreach (string slot in rigs)
			{
				if (template.isValidFor(slot))
				{
					loadout[slot].Add(item);
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
