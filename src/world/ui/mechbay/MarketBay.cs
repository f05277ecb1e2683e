/*
 * Builds and runs the mech market screen. For each base mech template, skipping dev-only ones
 * outside development, it fills a grid panel with a 3D display mech, a weapon or a lock state,
 * texts and cost buttons. Items are sorted by DisplayOrder and matched to panels by child index,
 * and each is wrapped in a Slot that owns that panel's display objects and click handlers. A click
 * checks availability, then hangar space, then affordability, and leads through popups to a
 * purchase, a resource top-up, a challenge zone or an error. updateCosts recolours prices against
 * current resources, and dispose tears the slots down.
 */
using UnityEngine;
using units;
using System.Collections.Generic;
using utils;
using settings;
using System;
using metaMap;
using Engine;

namespace world.ui.mechbay
{
    /// <summary>
    /// Market screen inside the mech bay. The constructor builds every panel at once through
    /// addMechs, and the slots it creates stay alive until dispose.
    /// </summary>
    public class MarketBay : WorldBay
    {
        /// <summary>
        /// Why a mech can't be bought right now. MarketItem.available and the static available
        /// check the cases in the order Locked, CommandRankLocked, ChallengeLocked, and return Good
        /// only when none of them applies.
        /// </summary>
        public enum EAvailability
        {
            Good,
            Locked,

            CommandRankLocked,
            ChallengeLocked,
        }

        /// <summary>
        /// One Slot per market item, in sorted display order. Filled by addMechs and read by
        /// updateCosts and dispose.
        /// </summary>
        private List<Slot> m_slots;

        /// <summary>
        /// Factory used in place of the constructor. It always returns the WidescreenMarketBay
        /// subclass, so the virtual Body and createWeapon can differ from the versions here.
        /// </summary>
        static public MarketBay Create(MechBayController controller)
        {
            return new WidescreenMarketBay(controller);
        }
        // Use this for initialization
        public MarketBay(MechBayController controller)
            : base(controller)
        {
            // declutter - disable that tank of green gas
            Transform holoInfo = UnityUtils.getTransform(controller.Screen, "Mech");
            // The "Mech" holo object under the controller screen is turned off before the panels
            // are built.
            holoInfo.gameObject.SetActive(false);

            addMechs();
        }

        /// <summary>
        /// Static availability check for a template, also used by MarketItem.available after that
        /// item's own Locked flag. The player's command rank is read from the Home player save, so
        /// rank locks are judged against that player.
        /// </summary>
        static public EAvailability available(MechTemplate template)
        {
            if (template != null)
            {
                if (template.Locked)
                {
                    return EAvailability.Locked;
                }
            }

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            // A rank equal to RequiredCommandRank passes. For example, rank 5 with a requirement
            // of 5 goes on to the challenge check, while rank 4 returns CommandRankLocked.
            if (player.CommandRank < template.RequiredCommandRank)
            {
                return EAvailability.CommandRankLocked;
            }

            if (template.isChallengeLocked())
            {
                return EAvailability.ChallengeLocked;
            }

            return EAvailability.Good;
        }

        /// <summary>
        /// Shows a full-screen "mech purchased" overlay with the template's purchase rig placed
        /// inside it. onComplete is passed to the overlay's MechPurchaseBehaviour, and the overlay
        /// itself handles its dismissal. This method only builds the overlay and returns at once.
        /// </summary>
        static public void showRigPurchaseSplash(MechTemplate mechTemplate, WorldDispatcher.onCallback onComplete)
        {
            UnityEngine.Object template = TemplateCache.getTemplate("Mechs/MechPurchase/MechPurchase");
            GameObject overlay = (GameObject)GameObject.Instantiate(template);
            UnityUtils.SetLayer(overlay, NGUIUtils.LAYER_FOREGROUND);

            overlay.transform.parent = NGUIUtils.Windows.transform;
            // The overlay is pushed to z = -50 under the Windows root so that it draws in front of
            // the other window content on that root.
            overlay.transform.localPosition = Vector3.back * 50;
            overlay.transform.localScale = Vector3.one;

            GameObject rigTemplate = TemplateCache.getTemplate(mechTemplate.PurchaseTemplate);
            GameObject rig = (GameObject)GameObject.Instantiate(rigTemplate);

            // The rig is reset to the anchor's origin, rotation and unit scale, so the overlay
            // prefab's MechTemplateAnchor alone decides where the rig appears.
            Transform anchor = UnityUtils.getTransform(overlay, "MechTemplateAnchor");
            rig.transform.parent = anchor;
            rig.transform.localPosition = Vector3.zero;
            rig.transform.localRotation = Quaternion.identity;
            rig.transform.localScale = Vector3.one;

            MechPurchaseBehaviour purchase = overlay.GetComponent<MechPurchaseBehaviour>();
            purchase.OnComplete = onComplete;

            NGUIUtils.setLabel(overlay, "Label", Localizer.lookup("notices", "mechbay_mechPurchased", Localizer.sub("value", mechTemplate.Name)));
            NGUIUtils.setLabel(overlay, "TapToContinueLabel", Localizer.lookup("ui", "bubbleSkip"));

            Engine.audio.AudioManager.Instance.queue("rigSplash");
        }

        /// <summary>
        /// Builds the whole market in one pass. It collects items, sorts them, clones enough
        /// panels, and fills each panel in order. It then lays out the grid, resets the scroll
        /// view, and paints costs. It runs once, from the constructor.
        /// </summary>
        private void addMechs()
        {
            List<MarketItem> items = new List<MarketItem>();
            // Outside the Development environment, templates flagged DevOnly are left out of the
            // market.
            bool inDevMode = net.CYTATEC.instance.getEnvironment() == metaMap.environment.EEnvironment.Development;
            foreach (var keyPair in MechTemplate.Templates)
            {
                MechTemplate template = keyPair.Value;
                if(template.Base == null) //we're only interested in base mechs in this loop
                {
                    if (inDevMode || !template.DevOnly)
                    {
                        // The loadout is copied before BaseSkin is appended, so the template's own
                        // Loadout is not changed. The item's loadout is the template loadout plus
                        // the base skin as its last entry.
                        List<string> loadout = new List<string>(template.Loadout);
                        loadout.Add(template.BaseSkin);

                        MarketItem item = new MarketItem();
                        item.Template = template;
                        item.Cost = template.Cost();
                        item.Loadout = loadout.ToArray();
                        item.Name = template.Name;
                        item.Desc = template.Desc;
                        item.Bundle = false;
                        item.Locked = template.Locked;
                        items.Add(item);
                    }
                }
            }

            // Ascending DisplayOrder, so an item with order 1 appears before one with order 3.
            // Panel i then shows the i-th item in this order.
            items.Sort(mechCompare);

            // The screen prefab may hold either a UIGrid or a UITable. The same container is used
            // later to read panels by child index and to reposition them.
            UIWidgetContainer grid = m_screen.GetComponentInChildren<UIGrid>();
            if(grid == null)
            {
                grid = m_screen.GetComponentInChildren<UITable>();
            }

            createPanels(grid, items.Count);

            // This static flag is set before any display mech is created here, so every market
            // mech starts with a randomised idle.
            MechAnimController.RANDOMISE_IDLE = true;
            float verticalPosition = -140;
            // Widescreen layouts place the display mech 20 units higher, at -120 instead of -140.
            if (m_mechBay.WideScreen)
            {
                verticalPosition = -120;
            }
            int i = 0;
            m_slots = new List<Slot>();

            foreach (MarketItem item in items)
            {
                // Relies on createPanels having made at least items.Count children. Item i takes
                // child i.
                GameObject panel = grid.transform.GetChild(i++).gameObject;

                Slot slot = new Slot(panel);
                slot.Controller = m_mechBay;
                slot.Bay = this;
                float scale = 1.22f;
                // The display mech is created at a size of 55 × 1.22 = 67.1, then tilted forward
                // an extra 10 degrees on top of whatever rotation the factory gave it.
                slot.DisplayObject = UnitFactory.createDisplayMech(item.Template, panel, 55 * scale);
                slot.DisplayObject.transform.localPosition = new Vector3(0, verticalPosition, 0);
                slot.DisplayObject.transform.localRotation *= Quaternion.Euler(10, 0, 0);

                // Panels without a "Sprite Texture" child are left as they are. When the child
                // exists, it is turned on and given the template's market texture.
                Transform spriteTransform = UnityUtils.getTransform(panel, "Sprite Texture");
                if (spriteTransform != null)
                {
                    spriteTransform.gameObject.SetActive(true);

                    UITexture texture = spriteTransform.gameObject.GetComponent<UITexture>();

                    texture.mainTexture = TextureCache.getTexture(item.Template.MarketTexture);
                }

                EAvailability availability = item.available();

                // Only buyable mechs get a weapon. applyLoadout fits the loadout to the display
                // mech, and createWeapon shows the returned weapon beside it and writes its name
                // into the subheader.
                if (availability == EAvailability.Good)
                {
                    //if it's available then give it a weapon
                    ComponentTemplate weapon = MechTemplate.applyLoadout(item.Loadout, item.Template, slot.DisplayObject, null);

                    createWeapon(panel, slot, item, weapon);
                }
                else
                {
                    //if it's not good, remove the weapon and set the mech to appear mostly blue
                    UnityUtils.setLockedShader(slot.DisplayObject, true); //silhouette it.
                    MechAnimController animController = slot.DisplayObject.GetComponent<MechAnimController>();
                    animController.InitialMode = MechAnimController.EMode.NoWeapon;
                    
                    //hide the buttons
                    Transform buttons = UnityUtils.getTransform(panel, "Buttons");
                    if (buttons != null)
                    {
                        buttons.gameObject.SetActive(false);
                    }

                    //And disable interaction with it
                    UIButton button = panel.GetComponent<UIButton>();

                    // Fully locked and rank-locked panels have their button turned off, so they
                    // don't react to clicks. Challenge-locked panels keep theirs enabled so that
                    // onClicked can offer the challenge popup.
                    if (item.Locked)
                    {
                        if(button != null)
                        {
                            button.enabled = false;
                        }
                        NGUIUtils.setLabel(panel, "Label Subheader", Localizer.lookup("objects", "lockedInfo")); //overwrite cost with earned info
                    }
                    else if(availability == EAvailability.CommandRankLocked)
                    {
                        if(button != null)
                        {
                            button.enabled = false;
                        }
                        // The lock reason is written in INVALID_COLOR and fills in the required
                        // rank, for example "5" when RequiredCommandRank is 5.
                        NGUIUtils.setLabel(panel, "Label Subheader", Localizer.lookup("ui", "objectUpgrade_requiredCommandRank", Localizer.sub("value", item.Template.RequiredCommandRank.ToString())), TextUtils.INVALID_COLOR); //overwrite cost with earned info
                    }
                    else if (availability == EAvailability.ChallengeLocked)
                    {
                        NGUIUtils.setLabel(panel, "Label Subheader", Localizer.lookup("ui", "market_challengeLocked"), TextUtils.INVALID_COLOR); //overwrite cost with earned info
                    }

                }

                // The layer is set after the weapon or locked setup, so every part of the display
                // mech renders on the UI object layer.
                UnityUtils.SetLayer(slot.DisplayObject, NGUIUtils.LAYER_UI_OBJECT);

                Transform[] costPaths =
                        {
							UnityUtils.getTransform(panel, "1 Button"),
							UnityUtils.getTransform(panel, "2 Buttons")
                        };

                // Unavailable items get no cost button, and slot.Button stays null. updateCosts
                // skips slots with a null Button.
                if (item.available() != EAvailability.Good)
                {
                    costPaths[0].gameObject.SetActive(false);
                    costPaths[1].gameObject.SetActive(false);
                }
                else
                {
                    // One cost slot uses the "1 Button" layout. Any other count uses "2 Buttons",
                    // and updateCosts fills its "1 Resource" and "2 Resource" panels.
                    int numSlots = CostUtils.numCosts(item.Cost);
                    //ok we ought to see how many cost slots we have.
                    if (numSlots == 1)
                    {
                        costPaths[0].gameObject.SetActive(true);
                        costPaths[1].gameObject.SetActive(false);
                        slot.Button = costPaths[0].gameObject;
                    }
                    else
                    {
                        costPaths[0].gameObject.SetActive(false);
                        costPaths[1].gameObject.SetActive(true); //two cost slotsm, but at least one may be hidden
                        slot.Button = costPaths[1].gameObject;
                    }
                }

                slot.Item = item;
                // init registers the info button handler. Slot.dispose later unregisters it.
                slot.init();

                m_slots.Add(slot);
                NGUIUtils.setLabel(panel, "Label Header", item.Template.Locked ? Localizer.lookup("objects", "lockedName") : item.Name);
                NGUIUtils.setLabel(panel, "Label Body", Body(item));
                // A click anywhere on the panel goes to Slot.onClicked, which checks availability
                // again before doing anything.
                NGUIUtils.setClick(panel, slot.onClicked, true);
            }

            // The grid is repositioned only after every panel is filled, so cloned panels are laid
            // out in their final order.
            if (grid is UIGrid)
            {
                (grid as UIGrid).Reposition();
            }
            else
            {
                (grid as UITable).Reposition();
            }

            // After layout, the scroll view's anchors are reset and the view is scrolled back to
            // its start, so it matches the new panel count.
            UIScrollView scrollView = m_screen.GetComponentInChildren<UIScrollView>();
            scrollView.panel.ResetAnchors();
            scrollView.panel.SendMessage("OnAnchor");
            scrollView.ResetPosition();

            // Prices are painted once here. They can be repainted later with updateCosts when
            // resources change.
            updateCosts();
        }


        /// <summary>
        /// Panel body text. Locked templates hide their real description behind the shared locked
        /// text.
        /// </summary>
        virtual protected string Body(MarketItem item)
        {
            if (item.Template.Locked)
            {
                return Localizer.lookup("objects", "lockedDesc");
            }

            return item.Desc;
        }

        /// <summary>
        /// Places the weapon model under the panel at DisplayScale × 1.2, facing 90 degrees around
        /// Y, with its name in the subheader.
        /// </summary>
        virtual protected void createWeapon(GameObject panel, Slot slot, MarketItem item, ComponentTemplate componentTemplate)
        {
            NGUIUtils.setLabel(panel, "Label Subheader", componentTemplate.Name);
            slot.Weapon = UnityUtils.createDisplayObject(panel.transform, componentTemplate.getModelTemplate(), componentTemplate.DisplayScale * 1.2f);
            UnityUtils.SetLayer(slot.Weapon, NGUIUtils.LAYER_UI_OBJECT);
            // The base offset of (0, -200, 0) is moved by the model's bounds centre. For example,
            // with DisplayScale 1, a centre z of 2 adds 16 to x, and a centre y of 1 adds -8 - 5 =
            // -13 to y, giving (16, -213, 0). Models with no renderer keep the base offset.
            Vector3 offset = new Vector3(0, -200, 0);
            if (slot.Weapon.renderer != null)
            {
                offset.x += slot.Weapon.renderer.bounds.center.z * componentTemplate.DisplayScale * 8; //this is a bit messy
                offset.y += slot.Weapon.renderer.bounds.center.y * componentTemplate.DisplayScale * -8 - 5; //this is a bit messy
            }
            slot.Weapon.transform.localPosition = offset;
            slot.Weapon.transform.localRotation = Quaternion.Euler(0, 90, 0);
        }

        /// <summary>
        /// Each slot destroys its display and weapon objects and unregisters its info click before
        /// the list is cleared. The base class is called last.
        /// </summary>
        public override void dispose(Bay bay)
        {
            foreach (Slot slot in m_slots)
            {
                slot.dispose();
            }

            m_slots.Clear();

            // StartingObjectTemplate is cleared only when the bay is closing this screen. It is
            // left as is when the whole controller is being disposed.
            if (!m_mechBay.Disposing)
            {
                m_mechBay.StartingObjectTemplate = null; // the starting object has been loaded (assets?) and put on a mech            
            }

            base.dispose(bay);
        }

        override protected string ScreenName { get { return "Market"; } }


        /// <summary>
        /// Recolours every buyable slot's prices. A price the Home player can afford is white, and
        /// any other is INVALID_COLOR.
        /// </summary>
        public void updateCosts()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            string[] resourcePanels =
			                {
			                    "1 Resource",
			                    "2 Resource"
			                };
            foreach (Slot slot in m_slots)
            {
                int[] costs = slot.Item.Cost;

                if (slot.Button != null)
                {
                    int i = 0;
                    int j = 0;
                    // i is the resource index, the position in the cost array. j counts the
                    // non-zero costs and picks the panel. For example, costs {0, 500, 20} put
                    // resource 1 in "1 Resource" and resource 2 in "2 Resource". Zero entries get
                    // no panel.
                    foreach (int cost in costs)
                    {
                        if (cost != 0)
                        {
                            bool canBuy = player.getResource(i) >= cost;

                            Transform resourcePanel = UnityUtils.getTransform(slot.Button, resourcePanels[j++]);
                            UnityUtils.setButtonResourceIcon(resourcePanel.gameObject, i);
                            NGUIUtils.setLabel(resourcePanel.gameObject, "Label", TextUtils.getResourceString(i, cost), canBuy ? Color.white : TextUtils.INVALID_COLOR);
                        }

                        i++;
                    }
                }
            }
        }
        /// <summary>
        /// Clones the grid's first child until the grid holds count children. It never removes
        /// extra panels, and it needs at least one child to copy. For example, 1 child and 5 items
        /// means 4 copies.
        /// </summary>
        private void createPanels(UIWidgetContainer grid, int count)
        {
            GameObject prefab = grid.transform.GetChild(0).gameObject;

            int numChildren = grid.transform.childCount;

            for (int i = numChildren; i < count; i++)
            {
                UnityUtils.copy(prefab);
            }

        }

        /// <summary>
        /// Comparison for List.Sort that orders items by ascending DisplayOrder.
        /// </summary>
        int mechCompare(MarketItem m1, MarketItem m2)
        {
            return m1.Template.DisplayOrder - m2.Template.DisplayOrder;
        }

        /// <summary>
        /// A snapshot of one template's market data, taken in addMechs. Cost and Loadout are the
        /// values used for buying and for the info layer.
        /// </summary>
        protected class MarketItem
        {
            public MechTemplate Template;
            public int[] Cost;
            public string[] Loadout;
            public string Name;
            public string Desc;
            public bool Bundle;
            public bool Locked;

            public MarketItem()
            { }

            /// <summary>
            /// The item's own Locked flag wins. After that, the template rules of the static
            /// available apply.
            /// </summary>
            public EAvailability available()
            {
                if (Locked)
                    return EAvailability.Locked;

                return MarketBay.available(Template);
            }
        }

        /// <summary>
        /// Binds one market panel to its item and display objects, and handles that panel's clicks
        /// and popup replies. dispose drops every reference it holds, so it must not be used
        /// afterwards.
        /// </summary>
        protected class Slot
        {
            public MechBayController Controller;
            public MarketBay Bay;

            public MarketItem Item;
            public GameObject DisplayObject;
            public GameObject Weapon;
            public GameObject Button;
            private GameObject m_panel;

            public Slot(GameObject panel)
            {
                m_panel = panel;
            }

            public void init()
            {
                NGUIUtils.setClick(m_panel, "Button Info", onInfoClicked, true);
            }

            public void dispose()
            {
                if (m_panel != null)
                    NGUIUtils.setClick(m_panel, "Button Info", onInfoClicked, false);

                GameObject.Destroy(DisplayObject);
                GameObject.Destroy(Weapon);
                
                Controller = null;
                Bay = null;

                DisplayObject = null;
                Weapon = null;
                Button = null;
                Item = null;
                m_panel = null;
            }

            /// <summary>
            /// Good items first check hangar space, then affordability. Challenge-locked items may
            /// offer a route to the challenge. Locked and rank-locked items do nothing here.
            /// </summary>
            public void onClicked()
            {
                EAvailability availability = Item.available();

                if (availability == EAvailability.Good)
                {
                    // We need to check if the user has enough hangar slots for this mech first
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    int totalMechs = player.MechData.totalMechs();
                    int totalSlots = player.ownedHangarSlots();
                    // When owned hangar slots are no more than the mechs held, for example 4 slots
                    // and 4 mechs, no purchase is attempted. The popup's "show me" answer leads to
                    // closeAndShowSlot(null).
                    if (totalSlots <= totalMechs)
                    {
                        // Not enough slots so we need to show the player a message asking if they want to purchase one
                        GenericPopupLayer popupLayer = new GenericPopupLayer(
                                Localizer.lookup("notices:mechbay_noSlots"),
                                PopupLayer.EType.YesNo,
                                onNoHangarsQuery)
                        {
                            LeftButtonText = Localizer.lookup("ui:ok"),
                            RightButtonText = Localizer.lookup("ui:showMe"),
                            Header = Localizer.lookup("notices", "mechbay_noSlotsHeader"),
                            Icon = "ic_Locked",
                            Target = MechBayController.Instance.gameObject
                        };
                        popupLayer.AdditionalCameras = new List<Camera> { NGUIUtils.ItemCamera().camera, NGUIUtils.UiCam };
                        LayerManager.Current.addLayer(popupLayer);
                    }
                    else
                    {
                        // Determine if the player can afford this mech
                        Player.EBuyResult result = player.canBuy(Item.Cost);

                        // Show an error popup if this is the case
                        if (result == Player.EBuyResult.Success)
                        {
                            PopupLayer popupLayer = new PopupLayer(Localizer.lookup("notices", "mechbay_purchaseQuery"), PopupLayer.EType.YesNo, onPurchaseQuery)
                            {
                                Header = Localizer.lookup("notices", "mechbay_purchaseQueryHeader"),
                                Icon = "ic_Mech",
                                Target = MechBayController.Instance.gameObject,
                            };
                            popupLayer.AdditionalCameras.AddRange(MechBayController.Instance.additionalCameras());
                            popupLayer.AdditionalCameras.Add(NGUIUtils.UiCam);
                            popupLayer.AdditionalCameras.Add(NGUIUtils.ItemCamera().camera);
                            LayerManager.Current.addLayer(popupLayer);
                        }
                        else
                        {
                            showErrorPopup(Item, result);
                        }
                    }
                }
                else if(availability == EAvailability.ChallengeLocked)
                {
                    MetaMap.Challenge challenge = MetaMap.getMechChallenge(Item.Template.Id);

                    if(challenge == null)
                    {
                        return;
                    }

                    // The challenge popup appears only when the challenge's mech has this template
                    // as its root. Otherwise the click does nothing.
                    string rootMech = UpgradeMatrix.getRoot(challenge.Mech);

                    if (rootMech == Item.Template.Id)
                    {
                        GenericPopupLayer popupLayer = GenericPopupLayer.createShowMePopup(Localizer.lookup(challenge.GatedMessage), onChallengeLockedQuery, challenge);
                        popupLayer.Header = Localizer.lookup("ui", "market_challengeShowMeHeader");
                        popupLayer.Icon = "ic_Map";
                        popupLayer.AdditionalCameras.Add(NGUIUtils.UiCam);
                        LayerManager.Current.addLayer(popupLayer);
                    }
                }

            }

            /// <summary>
            /// On Yes, the cost is spent from the Home player, and the result of the spend goes to
            /// onBuyComplete. Any other answer leaves the player's resources untouched.
            /// </summary>
            void onPurchaseQuery(PopupLayer.EResult result, object data)
            {
                if (result == PopupLayer.EResult.Yes)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);

                    // Has the player got the resources
                    Player.EBuyResult result2 = player.spend(Item.Cost, Player.EUpdateResourcesContext.MechPurchase, Item.Name);

                    // Try to buy this mech
                    onBuyComplete(result2, Item.Template.Id, data);
                }
            }

            /// <summary>
            /// On Yes, the next meta map visit starts at the challenge's zone. The mech bay is
            /// closed before entering the meta map.
            /// </summary>
            void onChallengeLockedQuery(PopupLayer.EResult result, object data)
            {
                if (result == PopupLayer.EResult.Yes)
                {
                    MetaMap.Challenge challenge = data as MetaMap.Challenge;

                    MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
                    metaData.StartingZone = challenge.Zone;
                    MechBayController.Instance.close();
                    WorldInstance.enterMeta();
                }
            }

            void onNoHangarsQuery(PopupLayer.EResult result, object data)
            {
                if (result == PopupLayer.EResult.Yes)
                {
                    closeAndShowSlot(null);
                }
            }

            /// <summary>
            /// Closes the mech bay by sending OnClick to the "Button Back" object, then scrolls the
            /// hangar grid. With a mech, the grid centres on it and opens its context menu. With
            /// null, it centres on the last slot, index numSlots() - 1.
            /// </summary>
            private void closeAndShowSlot(Mech mech)
            {
                // Close the mechbay
                MechBayController mechbayController = Controller;
                // Controller and MechGrid are read into locals before the Back click. The steps
                // after the click then don't read the Controller field, which Slot.dispose sets to
                // null.
                MechGrid mechGrid = Controller.MechGrid;
                GameObject closeButton = GameObject.Find("Button Back");
                closeButton.SendMessage("OnClick");

                // Show the first slot
                if (mech != null)
                {
                    mechGrid.centerOn(mech, false);
                    mechbayController.showContextMenu(true);
                }
                else
                {
                    mechGrid.centerOn(mechGrid.numSlots() - 1, false, 1);
                }
            }

            /// <summary>
            /// Runs only on a successful spend; any other result does nothing. In order, it shows
            /// the splash, adds the mech with this item's loadout, reports stats and achievements,
            /// and refreshes the hangar grid. It then builds a Mech with the new id to pass to
            /// closeAndShowSlot.
            /// </summary>
            void onBuyComplete(Player.EBuyResult buyResult, string id, object data)
            {
                if (buyResult == Player.EBuyResult.Success)
                {
                    // Find the matching template
                    MechTemplate template = MechTemplate.Templates[id];

                    // Show the purchase splash screen
                    showRigPurchaseSplash(template, null);

                    // Add the mech
                    string mechId = MechData.addNewMech(id, Item.Loadout, Item.Bundle, false);

                    StatsManager.shop("mech_bay", "purchase", id);
                    Platform.Achievements.report();

                    // Add new mech(s) to the hangar
                    Controller.MechGrid.addMissingMechs();

                    // Close the mechbay and show this mech
                    Mech mech = new Mech();
                    mech.Template = Item.Template;
                    mech.Id = mechId;
                    closeAndShowSlot(mech);
                }
            }

            /// <summary>
            /// NoCash opens the resource purchase flow for this item's cost. A successful top-up
            /// comes back through onPurchasedResources. PurchaseFailed shows the platform's last
            /// failure message. Any other result shows nothing.
            /// </summary>
            void showErrorPopup(MarketItem item, Player.EBuyResult buyResult)
            {
                if (buyResult == Player.EBuyResult.NoCash)
                {
                    List<Camera> cameras = new List<Camera>();
                    cameras.Add(NGUIUtils.ItemCamera().camera);
                    cameras.AddRange(MechBayController.Instance.additionalCameras());
                    cameras.Add(NGUIUtils.UiCam);
                    PurchaseResourcesController.Create(item.Cost, "notices:buildmenu_noCash", onPurchasedResources,
                                                        null, "rigMarket", MechBayController.Instance.gameObject, cameras);
                }
                else if (buyResult == Player.EBuyResult.PurchaseFailed)
                {
                    LayerManager.Current.addLayer(new PopupLayer(Platform.PurchaseManager.lastTransactionFailureMessage, PopupLayer.EType.Ok));
                }
            }

            /// <summary>
            /// Re-runs the whole click, so hangar space and affordability are checked again before
            /// the confirm popup.
            /// </summary>
            void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
            {
                if (result == PurchaseResourcesController.EResult.Success)
                {
                    // Attempt to buy this mech now
                    onClicked();
                }
            }

            /// <summary>
            /// Opens the template info layer with this item's loadout, including the appended base
            /// skin.
            /// </summary>
            void onInfoClicked()
            {
                MechTemplateInfoLayer layer = new MechTemplateInfoLayer(null, Item.Template, Item.Loadout, MechBayController.Instance.gameObject);
                layer.AdditionalCameras.Add(NGUIUtils.UiCam);
                LayerManager.Current.addLayer(layer);
            }
        }
    }
}
