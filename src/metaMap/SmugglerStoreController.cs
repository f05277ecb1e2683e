/*
 * Shows the black market store for one sector: a timed list of components that can each be bought
 * once. Create sets the sector, the timing and the close callback, then loads the sector's item
 * ids before Start runs. Start hooks up the buttons, the HUD and the back handler, and builds one
 * Card per item. A purchase goes through canBuy, then a confirmation or top-up popup, then
 * Player.buy. A successful buy is recorded in MetaData and every card's button is refreshed.
 * CardVisible is shared by all cards so that only one purchase flow is open at a time. Closing
 * destroys the object; OnDestroy undoes the setup and then calls the close callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using Engine;
using utils;
using world;
using settings;
using world.ui.mechbay;
using world.ui;

namespace metaMap
{
    public class SmugglerStoreController : MonoBehaviour
    {
        public delegate void onEvent();

        /// <summary>
        /// Set while a purchase flow is open. onInfo and onPurchase do nothing while it is true,
        /// and the purchase callbacks clear it.
        /// </summary>
        public bool CardVisible = false;

        private List<ComponentTemplate> m_templates;
        private List<Card> m_cards;
        private PlayerHud m_playerHud;
        private GameObject m_blurredBackground;
        private GameObject m_navigationUI;
        private onEvent m_onClosed;
        /// <summary>
        /// Seconds left until the countdown label is next refreshed; it starts at zero, so the
        /// first Update draws the label at once.
        /// </summary>
        private float m_timerTimeout;
        /// <summary>
        /// m_startTime and m_duration are combined with TimeUtils.getServerTime, so they must be in
        /// the same units.
        /// </summary>
        private long m_startTime;
        private long m_duration;
        private int m_sectorId;
        private ProcessManager.Callback m_onBackFurther = null;

        public static void Create(int sectorId, long startTime, long duration, onEvent onClosed)
        {
            GameObject prefab = NGUIUtils.Create("UI/Game/BlackMarket_Store", 1);
            prefab.layer = NGUIUtils.LAYER_UI;
            SmugglerStoreController dialog = prefab.AddComponent<SmugglerStoreController>();
            dialog.m_sectorId = sectorId;
            dialog.m_startTime = startTime;
            dialog.m_duration = duration;
            dialog.m_onClosed = onClosed;
            // Called after the fields are set, because AddComponent runs Awake immediately and
            // getItems needs m_sectorId. Start runs later, by which time m_templates is already
            // filled.
            dialog.init();
        }

        private void init()
        {
            getItems();
        }

        private void Awake()
        {
            m_blurredBackground = BlurredBackBufferDeferred.Create();
            BlurredBackBufferDeferred blurrer = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
            blurrer.Parent = gameObject.transform;
            blurrer.AddCamera(NGUIUtils.UiCam);
            // The blur covers the UI, navigation and main cameras.
            blurrer.AddCamera(global::MetaMapManager.NavigationCamera);
            blurrer.AddCamera(Camera.main);
            blurrer.Depth = 0;
            blurrer.Position = 0;
        }

        void Start()
        {
            NGUIUtils.setClick(gameObject, "Button Close", onClose);

            NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("meta", "blackMarket_title"));
            NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup("meta", "blackMarket_body"));

            m_playerHud = new PlayerHud(gameObject, false, false);

            m_navigationUI = GameObject.Find("NavigationOverlay");
            if (m_navigationUI != null)
            {
                m_navigationUI.SetActive(false);
            }
            UIDispatcher.playerCardClose();

            addItems();
            // The returned handler is restored in OnDestroy; until then the back button closes the
            // store.
            m_onBackFurther = ProcessManager.setOnBack(onBackButton);
        }

        private void onBackButton(object data)
        {
            onClose();
        }

        void OnDestroy()
        {
            // The same teardown runs however the object is destroyed. m_onClosed is called last,
            // after the overlay and back handler have been restored.
            BlurredBackBufferDeferred.Dispose(m_blurredBackground);
            m_blurredBackground = null;
            m_playerHud.dispose();
            m_playerHud = null;
            m_templates = null;
            m_cards = null;
            if (m_navigationUI != null)
            {
                m_navigationUI.SetActive(true);
            }
            ProcessManager.setOnBack(m_onBackFurther);
            m_onBackFurther = null;
            m_onClosed();
        }

        void Update()
        {
            float dt = Time.deltaTime;
            updateTimer(dt);
        }

        private void onClose()
        {
            // All teardown lives in OnDestroy, so this method only destroys the object.
            Destroy(gameObject);
        }

        /// <summary>
        /// Called after a purchase, so every card re-reads its sold-out state, not just the one
        /// that was bought.
        /// </summary>
        private void updateButtons()
        {
            foreach (Card card in m_cards)
            {
                card.updateButton();
            }
        }

        private void getItems()
        {
            MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);

            m_templates = new List<ComponentTemplate>();
            object items = metaData.getBlackMarketItems(m_sectorId);
            // Expects the sector's items as a list of objects whose ToString gives a component id;
            // each id must be a key of ComponentTemplates.
            List<object> list = items as List<object>;
            foreach (object o in list)
            {
                string id = o.ToString();
                m_templates.Add(ComponentTemplate.ComponentTemplates[id]);
            }
        }

        private void addItems()
        {
            Transform scrollView = gameObject.getTransform("Scroll View");
            UITable table = scrollView.GetComponentInChildren<UITable>();

            // Resizes the table to match the item count by copying the first child until there are
            // enough, which relies on each copy being added under the table. With 2 children and 5
            // items, three copies are made.
            while (table.transform.childCount < m_templates.Count)
            {
                table.transform.GetChild(0).gameObject.copy();
            }

            // Surplus children are removed from the end; with 7 children and 5 items the loop runs
            // for index 7 and 6. DestroyImmediate is used because Destroy leaves childCount
            // unchanged until the end of the frame, so the same child would be picked again and
            // cards would bind to panels that are about to go.
            for (int index = table.transform.childCount; index > m_templates.Count; index--)
            {
                DestroyImmediate(table.transform.GetChild(table.transform.childCount - 1).gameObject);
            }

            m_cards = new List<Card>();
            foreach (ComponentTemplate template in m_templates)
            {
                // Card i binds to child i, which exists after the resize above.
                Card card = new Card(table.transform.GetChild(m_cards.Count).gameObject, template, m_sectorId);
                card.Controller = this;
                m_cards.Add(card);
            }

            // Re-lays out the resized table and scrolls the view back to its start.
            table.Reposition();

            UIScrollView sv = scrollView.GetComponent<UIScrollView>();
            sv.ResetPosition();
        }

        private void updateTimer(float time)
        {
            // Counts down by frame time; on reaching zero it resets to one second and redraws the
            // label.
            m_timerTimeout -= time;
            if (m_timerTimeout <= 0)
            {
                m_timerTimeout = 1.0f;
                long now = TimeUtils.getServerTime();
                long elapsed = now - m_startTime;
                // Clamped so an expired market shows zero rather than a negative time: a duration
                // of 100 with 130 elapsed gives -30, which is shown as 0.
                long remaining = m_duration - elapsed;
                if (remaining < 0)
                {
                    remaining = 0;
                }
                Transform timer = gameObject.getTransform("Timer");
                string normalString = Localizer.lookup("meta", "blackMarket_endsIn", Localizer.sub("value", TimeUtils.format(remaining)));
                timer.gameObject.setLabel("Label", normalString);
            }
        }

        /// <summary>
        /// Fills one store panel with its name, type, limit portraits, as many stats as the panel
        /// has Row children, a 3D model, and either a purchase or a sold-out button.
        /// </summary>
        private class Card
        {
            public SmugglerStoreController Controller;

            private List<ComponentInfoLayer.Bar> m_bars;
            private ComponentTemplate m_template;
            private GameObject m_displayObject;
            private GameObject m_card;
            private int m_sectorId;
            private bool m_soldOut;

            public Card(GameObject card, ComponentTemplate template, int sectorId)
            {
                m_card = card;
                m_template = template;
                m_sectorId = sectorId;

                Player player = Player.getPlayer(UserSerialization.ELocation.Home);

                card.setLabel("Label Item", template.Name, Color.white);
                card.setLabel("Label Prerequisite", string.Empty);                

                string component = template.componentLevelName();
                card.setLabel("Label ComponentType", component);

                int statIndex = 0;
                Transform stat_parent = card.getTransform("Stats");
                Transform table = stat_parent.gameObject.getTransform("Table");

                GameUtils.addLimitPortraits(table, template);

                List<string> headers = new List<string>();
                List<string> datas = new List<string>();
                world.ComponentUtils.getStats(m_template, headers, datas);

                string mechId = null;
                // Tries getMatch with 0 and then 1; the first mech found supplies the comparison
                // bars for the info layer.
                for (statIndex = 0; statIndex < 2; statIndex++)
                {
                    mechId = player.MechData.getMatch(m_template, statIndex);
                    if (mechId != null)
                    {
                        m_bars = ComponentInfoLayer.createBars(player.MechData.getMech(mechId), m_template);
                        break;
                    }
                }

                // With no matching mech, the bars are built in the loop below from the displayed
                // stats, each with value 0.
                if (mechId == null)
                {
                    m_bars = new List<ComponentInfoLayer.Bar>();
                }

                statIndex = 0;
                Transform stats = card.getTransform("Stats");
                // Each child named Row takes the next stat, and rows past the stat count are
                // blanked. With 3 stats and 4 rows, the fourth row is empty. Stats beyond the row
                // count are neither shown nor added to the bars.
                foreach (Transform child in stats)
                {
                    if (child.name == "Row")
                    {
                        if (statIndex < headers.Count)
                        {
                            child.gameObject.setLabel("Label Header", headers[statIndex]);
                            child.gameObject.setLabel("Label Data", datas[statIndex]);

                            if (mechId == null)
                            {
                                ComponentInfoLayer.Bar bar = new ComponentInfoLayer.Bar(headers[statIndex], datas[statIndex], 0.0f);
                                m_bars.Add(bar);
                            }
                        }
                        else
                        {
                            child.gameObject.setLabel("Label Header", string.Empty);
                            child.gameObject.setLabel("Label Data", string.Empty);
                        }
                        statIndex++;
                    }
                }

                card.setClick("Info Button", onInfo, true);
                card.setClick(onPurchase, true);

                updateButton();
                createDisplayObject();
            }

            /// <summary>
            /// Reads this sector's sold-out state for the item from MetaData and shows either the
            /// sold-out button or the cost button. m_soldOut also gates onPurchase.
            /// </summary>
            public void updateButton()
            {
                Transform soldOut = m_card.getTransform("Button Soldout");
                Transform button = m_card.getTransform("Button Purchase");

                MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
                m_soldOut = metaData.purchased(m_sectorId.ToString(), m_template.Id);

                if (m_soldOut)
                {
                    soldOut.gameObject.SetActive(true);
                    button.gameObject.SetActive(false);
                    soldOut.gameObject.setLabel("Label", Localizer.lookup("ui", "blackmarket_soldout"));
                    
                }
                else
                {
                    soldOut.gameObject.SetActive(false);
                    button.gameObject.SetActive(true);
                    m_card.updateCostButton(m_template.Cost(), m_template.RequiredXP, m_template.ProductId);
                }
            }

            private void createDisplayObject()
            {
                bool isWeapon = (m_template.Type == "Weapon");
                // Weapons are scaled by 1.75 and shifted 30 units left, other types by 2.25 at x
                // 0, and all models are raised 50 units.
                float scale = isWeapon ? (1.75f) : (2.25f);
                float x = isWeapon ? (-30) : (0);
                float y = 50.0f;
                float z = -100.0f;

                string model = m_template.getModelTemplate();

                Transform parent = m_card.transform;

                m_displayObject = parent.createDisplayObject(model, m_template.DisplayScale * scale);
                m_displayObject.SetLayer(NGUIUtils.LAYER_UI);
                m_displayObject.transform.localPosition = new Vector3(x, y, z);

                m_displayObject.transform.localRotation = Quaternion.Euler(15.0f, 135.0f, -15.0f);
                m_template.modifyModel(m_displayObject);
            }

            private void onInfo()
            {
                if (!Controller.CardVisible)
                {
                    LayerManager.Current.addLayer(new ComponentInfoLayer(m_template, m_bars, Controller.gameObject));
                }
            }

            private void onPurchase()
            {
                // CardVisible is set before any popup opens, so further taps on any card are
                // ignored until a callback clears it.
                if (Controller.CardVisible == false && m_soldOut == false)
                {
                    Controller.CardVisible = true;
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    Player.EBuyResult result = player.canBuy(m_template, false);
                    if (result == Player.EBuyResult.Success)
                    {
                        int numMatches = player.MechData.numMatches(m_template, 0);
                        // The Purchase popup type is used only when exactly one mech matches;
                        // onBuyComplete treats the answer Three as equipping the item on the mech
                        // that getMatch returns for 0.
                        PopupLayer.EType popupType = (numMatches == 1) ? Engine.PopupLayer.EType.Purchase : Engine.PopupLayer.EType.YesNo;
                        ConfirmPurchaseController.Create((ObjectTemplate)m_template, popupType, Controller.gameObject, onPurchaseQueryResult, m_template, new List<Camera> { NGUIUtils.UiCam });
                    }
                    else if (result == Player.EBuyResult.NoBattlePoints)
                    {
                        CostUtils.showNotEnoughBattlePointsPopup(onBattlePointsPopupClosed);
                    }
                    else if (result == Player.EBuyResult.NoCash)
                    {
                        PurchaseResourcesController.Create(
                        m_template.Cost(),
                        "notices:mechbay_componentNoCash",
                        onPurchaseResources,
                        null,
                        "metaBlackMarketStore",
                        Controller.gameObject,
                        new List<Camera> { NGUIUtils.UiCam },
                        null);
                    }
                }
            }

            private void onBattlePointsPopupClosed(PopupLayer.EResult result, object data)
            {
                Controller.CardVisible = false;
            }

            /// <summary>
            /// CardVisible is cleared before the retry because onPurchase does nothing while it is
            /// set; the retry runs canBuy again.
            /// </summary>
            private void onPurchaseResources(PurchaseResourcesController.EResult result, object data)
            {
                Controller.CardVisible = false;
                if (result == PurchaseResourcesController.EResult.Success)
                {
                    onPurchase();
                }
            }

            private void onPurchaseQueryResult(PopupLayer.EResult result, object data)
            {
                Controller.CardVisible = false;                
                // Any answer other than No goes on to the buy, and the answer is passed through as
                // the result object so onBuyComplete can tell whether it was Three.
                if (result != PopupLayer.EResult.No)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    player.buy(m_template, false, onBuyComplete, result, false, null, "smuggler");        
                }

            }

            private void onBuyComplete(Player.EBuyResult buyResult, string itemId, object resultObj)
            {
                Controller.CardVisible = false;
                if (buyResult == Player.EBuyResult.Success)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    player.addToInventory(m_template.Id, 1);

                    PopupLayer.EResult popupResult = (PopupLayer.EResult)resultObj;
                    // Three equips the item on the matched mech, both locally and through
                    // rpc.Mechs.equip; any other answer only adds a news entry for the new
                    // inventory item.
                    if (popupResult == Engine.PopupLayer.EResult.Three)
                    {
                        string mechId = player.MechData.getMatch(m_template, 0);
                        int loadoutIndex = Player.getComponentTypeIndex(m_template.Type);
                        player.MechData.setLoadout(mechId, loadoutIndex, m_template.Id);
                        rpc.Mechs.equip(mechId, m_template.Id);
                    }
                    else
                    {
                        NewsNewInventoryItem news = new NewsNewInventoryItem();
                        news.init(m_template.Id);
                        player.NewsData.addEntry(news, player);
                    }
                    MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
                    // Recording the purchase is what makes updateButton show this item as sold
                    // out.
                    metaData.purchase(m_sectorId, m_template.Id);

                    UserSerialization.savePlayerForCache();

                    // Refreshes every card's button after the cache save.
                    Controller.updateButtons();
                    utils.StatsManager.shop("black_market", "purchase", itemId);
                }
            }
        }
    }
}
