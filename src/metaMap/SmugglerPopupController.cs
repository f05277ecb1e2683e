/*
 * Shows a modal offer to unlock the black market items, paid with either of two currencies, and
 * reports the outcome through a callback. Create builds the prefab and attaches the controller.
 * Awake then blurs the scene behind it and hides the navigation overlay, and Start fills in the
 * labels, buttons and item cards. Each buy path asks for confirmation in a popup before anything
 * is deducted, and a successful buy grants every item in MetaMap.SmugglerUnlockItems with a news
 * entry. close reports to the caller, destroys the object and restores the overlay, while
 * OnDestroy tears down the blur, lights, resource display and back-button handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using combat;
using Engine;
using Engine.audio;
using settings;
using UI;
using utils;
using world;
using world.ui;
using world.ui.mechbay;

namespace metaMap
{
    public class SmugglerPopupController : MonoBehaviour
    {
        /// <summary>
        /// Shader time step added once per frame. At 60 frames per second the "Time" value grows by
        /// about one per second, but it follows the frame count rather than wall-clock time.
        /// </summary>
        private const float INCREMENT = 1.0f / 60.0f;

        private List<Card> m_cards;
        private int[] m_unlockCost;
        private GameObject m_blurredBackground;
        private PlayerResources m_playerResources;
        private world.ui.SceneLights m_sceneLights;
        private OnEvent m_onEvent;
        private int m_unlockPoints;
        private UITexture m_characterTexture;
        /// <summary>
        /// Accumulated shader time fed to the character material; it starts at zero for each popup.
        /// </summary>
        private float m_incrementTime = 0.0f;
        private GameObject m_navigationOverlay;
        /// <summary>
        /// The back handler that was active before this popup took over; it is reinstated in
        /// OnDestroy.
        /// </summary>
        private ProcessManager.Callback m_onBackFurther = null;

        /// <summary>
        /// success is true only when the unlock went through; points is true when battle points
        /// paid for it, and false for influence or a plain close.
        /// </summary>
        public delegate void OnEvent(bool success, bool points);

        public static void Create(
            int sectorId,
            OnEvent onEvent)
        {
            GameObject prefab = NGUIUtils.Create("UI/Game/BlackMarket_Popup", 1);
            prefab.layer = NGUIUtils.LAYER_UI;
            // AddComponent runs Awake at once, so the callback is assigned after Awake; it is
            // first used when close runs.
            SmugglerPopupController dialog = prefab.AddComponent<SmugglerPopupController>();
            dialog.m_onEvent = onEvent;
        }

        private void Awake()
        {
            // The blur is parented to this popup and drawn at depth -1, so it sits behind the
            // popup's panel.
            m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main);
            BlurredBackBufferDeferred blurrer = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
            blurrer.Parent = gameObject.transform;
            blurrer.AddCamera(NGUIUtils.UiCam);
            blurrer.Depth = -1;
            blurrer.Position = 0;

            // Hidden while the popup is open and shown again in close, so the reference is kept
            // for that.
            m_navigationOverlay = GameObject.Find("NavigationOverlay");
            if (m_navigationOverlay != null)
            {
                m_navigationOverlay.SetActive(false);
            }
        }

        void Start()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            UIPanel panel = gameObject.GetComponent<UIPanel>();
            panel.depth = 50;
            m_sceneLights = new world.ui.SceneLights();
            m_sceneLights.enableSceneLights(false);
            NGUIUtils.enableItemCamera(false, true);            

            m_unlockCost = MetaMap.SmuggerUnlockCost;
            m_unlockPoints = MetaMap.SmuggerUnlockPoints;

            NGUIUtils.setClick(gameObject, "Button Close", onClose);
            NGUIUtils.setClick(gameObject, "Button 1", onBuyWithBattlePoints);
            NGUIUtils.setClick(gameObject, "Button 2", onBuyWithInfluence);

            NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("meta", "blackMarket_unlockHeader"));
            NGUIUtils.setLabel(gameObject, "Label Body", Localizer.lookup("meta", "blackMarket_unlockDesc"));

            Transform t = gameObject.getTransform("Button 1");
            string label = TextUtils.getResourceString(-1, m_unlockPoints);
            // The label is shown even when the player is short of points, but tinted with
            // INVALID_COLOR; the actual check is repeated in onBuyWithBattlePoints.
            if (player.Tier.Points >= m_unlockPoints)
            {
                t.gameObject.setLabel("Label", label);
            }
            else
            {
                t.gameObject.setLabel("Label", label, TextUtils.INVALID_COLOR);
            }
            Transform res = t.gameObject.getTransform("1 Resource");
            res.gameObject.setButtonResourceIcon(-20);
            t.gameObject.setLabel("Label Subheader", Localizer.lookup("meta", "blackMarket_button1Header"));

            t = gameObject.getTransform("Button 2");
            // The unlock cost is an array of per-resource amounts; the button shows the non-zero
            // amount together with the icon for the resource at that index.
            int cost = CostUtils.nonZeroCost(m_unlockCost);
            t.gameObject.setLabel("Label", cost.ToString());
            res = t.gameObject.getTransform("1 Resource");
            res.gameObject.setButtonResourceIcon(CostUtils.nonZeroIndex(m_unlockCost));
            t.gameObject.setLabel("Label Subheader", Localizer.lookup("meta", "blackMarket_button2Header"));

            t = gameObject.getTransform("Buttons");
            t.gameObject.setLabel("Label", Localizer.lookup("meta", "blackMarket_buttonSeperator"));

            Transform resources = gameObject.getTransform("Resources");
            m_playerResources = new PlayerResources(resources);

            addItems();

            Transform characterFrame = gameObject.getTransform("Sprite Character");
            m_characterTexture = characterFrame.GetComponent<UITexture>();

            metaMap.MetaMapDispatcher.sectorOptions();     
            // The handler returned by setOnBack is stored so OnDestroy can hand it back; until
            // then the back button closes this popup just as the close button does.
            m_onBackFurther = ProcessManager.setOnBack(onBackButton);
        }

        private void onBackButton(object data)
        {
            onClose();
        }

        void Update()
        {
            // drawCall stays null until NGUI has rendered the texture, so the shader time only
            // advances once the character is drawn.
            if (m_characterTexture.drawCall != null)
            {
                m_incrementTime += INCREMENT;
                m_characterTexture.drawCall.dynamicMaterial.SetFloat("Time", m_incrementTime);
            }
        }

        void OnDestroy()
        {
            // During application shutdown the shared objects may already be gone, so all cleanup
            // is skipped.
            if (ProcessManager.ApplicationQuitting)
            {
                return;
            }

            if (m_blurredBackground != null)
            {
                BlurredBackBufferDeferred.Dispose(m_blurredBackground);
                m_blurredBackground = null;
            }
            else
            {
                Logger.Crash("SmugglerPopupController OnDestroy m_blurredBackground is null");
            }

            NGUIUtils.enableItemCamera(false, false);

            m_sceneLights.dispose();
            m_sceneLights = null;
            m_playerResources.Dispose();
            m_playerResources = null;
            // Reinstalls the earlier back handler, so back presses after this popup go wherever
            // they went before it opened.
            ProcessManager.setOnBack(m_onBackFurther);
            m_onBackFurther = null;
        }

        private void onBuyWithBattlePoints()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            // Checked again here rather than relying on the label colour, because points may have
            // changed since Start.
            if (player.Tier.Points >= m_unlockPoints)
            {
                PopupLayer popup = new Engine.PopupLayer(Localizer.lookup("meta", "blackMarket_unlockConfirm"), Engine.PopupLayer.EType.YesNo, onSmugglerBattlePointsConfirm);
                popup.Header = Localizer.lookup("meta", "blackMarket_unlockConfirmHeader");
                popup.Model = "Resources/Prefabs/XP_01";
                popup.Target = gameObject;
                LayerManager.Current.addLayer(popup);
            }
            else
            {
                CostUtils.showNotEnoughBattlePointsPopup(null);
            }
        }

        private void onSmugglerBattlePointsConfirm(PopupLayer.EResult result, object data)
        {
            if (result == PopupLayer.EResult.Yes)
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                // Points are deducted only after the Yes answer, and the HUD refresh follows so
                // the displayed totals match.
                player.Tier.Points -= m_unlockPoints;
                UIDispatcher.Instance.OnUpdatePlayerUI();
                unlocked(true);
            }
        }

        private void onBuyWithInfluence()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            // canBuy only checks affordability; nothing is spent until the player confirms in
            // onSmugglerInfluenceConfirm. Any result other than Success or NoCash leaves the popup
            // unchanged.
            Player.EBuyResult result = player.canBuy(m_unlockCost);
            if (result == Player.EBuyResult.Success)
            {                
                PopupLayer popup = new Engine.PopupLayer(Localizer.lookup("meta", "blackMarket_unlockConfirm"), Engine.PopupLayer.EType.YesNo, onSmugglerInfluenceConfirm);
                popup.Header = Localizer.lookup("meta", "blackMarket_unlockConfirmHeader");                
                popup.Template = "inf01";
                popup.Target = gameObject;
                popup.AdditionalCameras.Add(NGUIUtils.UiCam);
                LayerManager.Current.addLayer(popup);
            }
            else if (result == Player.EBuyResult.NoCash)
            {
                // Offers to buy the missing resources; on success onPurchasedResources restarts
                // this method, so affordability is checked again.
                PurchaseResourcesController.Create(
                    m_unlockCost,
                    "notices:meta_blackMarketNoCash",
                    onPurchasedResources,
                    null,
                    "metaBlackMarketUnlock",
                    null,
                    new List<Camera> { NGUIUtils.UiCam },
                    null);
            }
        }

        private void onSmugglerInfluenceConfirm(PopupLayer.EResult result, object data)
        {
            if (result == PopupLayer.EResult.Yes)
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                // spend can still fail after the player confirms; in that case the popup stays
                // open and nothing is granted.
                Player.EBuyResult buyResult = player.spend(m_unlockCost, Player.EUpdateResourcesContext.MetaBlackMarketUnlock);
                if (buyResult == Player.EBuyResult.Success)
                {
                    unlocked(false);
                }
            }
        }

        /// <summary>
        /// points is passed straight through to the caller's callback so it can tell which currency
        /// paid.
        /// </summary>
        private void unlocked(bool points)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            // Each unlock item is granted once and also gets a news entry for the new inventory
            // item.
            foreach (string item in MetaMap.SmugglerUnlockItems)
            {
                player.addToInventory(item, 1);
                NewsNewInventoryItem news = new NewsNewInventoryItem();
                news.init(item);
                player.NewsData.addEntry(news, player);
            }
            AudioManager.Instance.queue("orbUnlockBlackMarket");
            close(true, points);
        }

        private void onClose()
        {
            close(false, false);
        }

        private void close(bool success, bool points)
        {
            // The callback runs before Destroy, and Unity defers the removal to the end of the
            // frame, so OnDestroy cleanup happens after the caller has reacted.
            m_onEvent(success, points);
            Destroy(gameObject);
            // The overlay is restored here rather than in OnDestroy, and the reference is cleared
            // so it is re-enabled only once.
            if (m_navigationOverlay != null)
            {
                m_navigationOverlay.SetActive(true);
                m_navigationOverlay = null;
            }
        }

        private void onPurchasedResources(PurchaseResourcesController.EResult result, object data)
        {
            if (result == PurchaseResourcesController.EResult.Success)
            {
                onBuyWithInfluence();
            }
        }

        /// <summary>
        /// Binds one Card to each existing child of the table, in order.
        /// </summary>
        private void addItems()
        {
            m_cards = new List<Card>();

            Transform scrollView = gameObject.getTransform("Scroll View");
            Transform table = scrollView.gameObject.getTransform("Table");

            foreach (string id in MetaMap.SmugglerUnlockItems)
            {
                if (settings.ComponentTemplate.ComponentTemplates.ContainsKey(id))
                {
                    // The child index is the number of cards built so far, so an id without a
                    // template is logged and does not use up a slot. For ids a, missing and c, a
                    // goes to child 0 and c to child 1. The table must have at least as many
                    // children as there are valid ids.
                    GameObject panel = table.GetChild(m_cards.Count).gameObject;
                    ComponentTemplate template = ComponentTemplate.ComponentTemplates[id];
                    Card card = new Card(panel, template);
                    m_cards.Add(card);
                }
                else
                {
                    Logger.Crash("no component called " + id);
                }
            }
        }

        /// <summary>
        /// Fills one prefab panel for an unlock item with its name, an optional damage stat, a 3D
        /// model and an info button.
        /// </summary>
        private class Card
        {
            private GameObject m_card;
            private GameObject m_displayObject;
            private ComponentTemplate m_template;

            public Card(GameObject panel, ComponentTemplate template)
            {
                panel.setLabel("Label Item", template.Name, Color.white);

                string header = string.Empty;
                string stat = string.Empty;

                // Only weapons get a stat line, showing their DPS to one decimal place; other
                // types leave the header and stat empty.
                if (template.Weapon != null)
                {
                    WeaponTemplate weapon = WeaponTemplate.getTemplate(template.Weapon);
                    header = Localizer.lookup("ui", "loadout_damage");
                    stat = TextUtils.DecimalPlaces(weapon.DPS(), 1, true);
                }

                panel.setLabel("Label Header", header);
                panel.setLabel("Label Stat", stat);
                panel.setClick("Info Button", onInfo);

                m_card = panel;
                m_template = template;

                createDisplayObject();
            }

            private void createDisplayObject()
            {
                bool isWeapon = (m_template.Type == "Weapon");
                // Weapons are drawn at 2.5 times their display scale and shifted 60 units left;
                // other types are centred at 2.25 times. A z of -100 places the model in front of
                // the panel.
                float scale = isWeapon ? (2.5f) : (2.25f);
                float x = isWeapon ? (-60) : (0);
                float y = 0;
                float z = -100.0f;

                string model = m_template.getModelTemplate();

                Transform parent = m_card.transform;

                m_displayObject = parent.createDisplayObject(model, m_template.DisplayScale * scale);
                m_displayObject.SetLayer(NGUIUtils.LAYER_UI_OBJECT);
                m_displayObject.transform.localPosition = new Vector3(x, y, z);

                m_displayObject.transform.localRotation = Quaternion.Euler(15.0f, 135.0f, -15.0f);
                m_template.modifyModel(m_displayObject);

                // The rarity effect is added under the same panel and rotated 180 degrees about
                // the vertical axis.
                GameObject rarityFX = ComponentList.addRarityFX(parent, m_template, 400.0f, NGUIUtils.LAYER_UI_OBJECT);
                rarityFX.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
            }

            private void onInfo()
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                // Tries each level from -10 to 10 and uses the first one for which getMatch
                // returns a mech, whose stats feed the info bars. If no level matches, no info
                // layer is opened.
                for (int level = -10; level <= 10; level++)
                {
                    string mechId = player.MechData.getMatch(m_template, level);
                    if (mechId != null)
                    {
                        List<ComponentInfoLayer.Bar> bars = ComponentInfoLayer.createBars(player.MechData.getMech(mechId), m_template);
                        LayerManager.Current.addLayer(new ComponentInfoLayer(m_template, bars, null));
                        break;
                    }
                }
            }
        }
    }
}
