/*
 * Drives the button for one mech level in the research tree. init works out owned (level already
 * reached) and available (the very next level) from the UpgradeMatrix level of the mech template,
 * then colours, labels and icons the button. A click leads to the bypass prompt, an info popup or
 * an upgrade popup, depending on that state. Completion arrives through a bypass or a dispatcher
 * event; it plays the charge-up, then after 0.5 s shows the level-up screen and asks for a
 * tier-page refresh. The constructor subscribes to dispatcher events that dispose unsubscribes.
 */
using System.Collections.Generic;
using static world.UserSerialization;
using Engine;
using Game;
using settings;

namespace world.ui
{
    internal class MechUpgradeHandler : TierGrid.Handler
    {
        public Mech Mech;
        public int MechLevel;
        private units.AbilityChargeUp m_chargeUp;
        private TierPage m_cachedPage;
        private float m_timeout;
        /// <summary>
        /// Both flags are set in init. complete also sets m_owned, so later completion events are
        /// ignored.
        /// </summary>
        private bool m_owned;
        private bool m_available;

        public MechUpgradeHandler(UnityEngine.GameObject button, TierPage page) : base(button, page)
        {
            // These subscriptions last until dispose; a handler that is never disposed keeps
            // receiving events.
            UI.UIDispatcher.Instance.OnMechUpgradeComplete += onMechUpgradeComplete;
            UI.UIDispatcher.Instance.OnMechClickUpgrade += onMechClickUpgrade;
        }

        private string uiName(int level)
        {
            return Localizer.lookup("objects", "mech_level_" + level);
        }

        public override void dispose()
        {
            UI.UIDispatcher.Instance.OnMechUpgradeComplete -= onMechUpgradeComplete;
            UI.UIDispatcher.Instance.OnMechClickUpgrade -= onMechClickUpgrade;
            // Clearing the charge-up lets complete skip the effect on a disposed handler.
            m_chargeUp = null;
            base.dispose();
        }

        public override void init()
        {
            if (m_disposed) return;
            Player player = Player.getPlayer(ELocation.Home);

            int playerLevel = settings.UpgradeMatrix.getLevel(Mech.Template.Id);
            // If the template's level is 3, MechLevel 4 is available, 2 and 3 are owned, and 5 is
            // neither.
            m_available = (MechLevel == (playerLevel + 1));
            m_owned = MechLevel <= playerLevel;

            m_timeout = 0;

            bool upgrading = player.MechData.isUpgrading(Mech);
            // Owned wins. Otherwise the next level shows Upgrading while the mech's upgrade runs,
            // or Available when it does not; any further level is Unavailable.
            TierPage.EColor c = m_owned ? TierPage.EColor.Owned : m_available ?  upgrading ?  TierPage.EColor.Upgrading : TierPage.EColor.Available : TierPage.EColor.Unavailable;

            activateLabel(true);
            utils.NGUIUtils.setLabel(Button, "Label", uiName(MechLevel), TierGrid.textColor(c));

            m_chargeUp = Button.AddComponent<units.AbilityChargeUp>();
            Layer = m_page.color(Button.transform, c).gameObject;

            // The page is stored so sendRefresh can name it after the 0.5 s delay.
            m_cachedPage = m_page;

            setIcon("ic_Upgrade", m_owned, m_available);
        }

        protected override void clicked()
        {
            Player player = Player.getPlayer(ELocation.Home);

            m_cachedPage = m_page;

            // A running upgrade on the next level can only be skipped by paying. RetryCallback
            // re-enters clicked so the whole state check runs again.
            if (m_available && player.MechData.isUpgrading(Mech))
            {
                ui.mechbay.RepairUtils.RetryCallback = clicked;
                List<Mech> mechs = new List<Mech>();
                mechs.Add(Mech);
                ui.mechbay.RepairUtils.bribeUpgrades(mechs, "notices:tierscreen_bypassUpgradeQuery", onGetBribeCost, onBribeComplete, ui.mechbay.ResearchBay.getTarget());
            }
            else if (m_owned)
            {
                // An owned level opens the info layer for this button's own template.
                MechTemplate template = MechTemplate.getTemplate(Destination);
                MechTemplateInfoLayer popup = new MechTemplateInfoLayer(Mech, template, null, ui.mechbay.ResearchBay.getTarget());
                popup.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
                LayerManager.Current.addLayer(popup);
            }
            else
            {
                // A level not yet reached opens the upgrade layer for the parent template, the
                // step this one is reached from.
                string destination = UpgradeMatrix.getParent(Destination);
                MechTemplate template = MechTemplate.getTemplate(destination);
                ui.mechbay.MechTemplateUpgradeLayer popup = new ui.mechbay.MechTemplateUpgradeLayer(Mech, template, onPopupClosed, onUpgradeStarted, ui.mechbay.ResearchBay.getTarget());
                popup.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
                LayerManager.Current.addLayer(popup);
            }
        }

        private void onBribeComplete(bool success)
        {
            if (success)
            {
                Engine.audio.AudioManager.Instance.queue("researchPurchase", 0);
                complete();
            }
        }

        private int[] onGetBribeCost()
        {
            int cost = utils.CostUtils.getUpgradeCost(Mech);
            return utils.CostUtils.createCosts(cost);
        }

        private void onMechClickUpgrade(object data)
        {
            // The event carries a template id; only the handler whose Destination matches reacts,
            // as if it had been clicked.
            string mechDestination = data.ToString();
            if (mechDestination == Destination)
            {
                clicked();
            }
        }

        private void onMechUpgradeComplete(object data)
        {
            Mech mech = data as Mech;

            // Only this mech's still-pending next level completes; owned or further levels ignore
            // the event.
            if (mech.Id == Mech.Id && !m_owned && m_available)
            {
                complete();
            }
        }

        private void complete()
        {
            // The m_owned guard makes a bypass followed by the dispatcher event, or a repeated
            // event, run the completion once.
            if (!m_owned)
            {
                m_owned = true;
                if (m_chargeUp != null)
                {
                    m_chargeUp.Play(false);
                }
                // The flag stays set during the 0.5 s charge-up, until sendRefresh clears it.
                MechUpgradeGrid.IS_ANIMATING_UPGRADE = true;
                Engine.ProcessManager.instance.addCallback(0.5f, sendRefresh);
            }
        }
    
        private void sendRefresh(object data)
        {
            // The flag is cleared even if the handler was disposed meanwhile; only the level-up
            // screen and page refresh are skipped.
            MechUpgradeGrid.IS_ANIMATING_UPGRADE = false;
            if (!m_disposed)
            {
                Player player = Player.getPlayer(ELocation.Home);
                Mech newMech = player.MechData.getMech(Mech.Id);
                MechLevelupController.Create(newMech);
                if (UI.UIDispatcher.Instance.OnRefreshTierPage != null)
                {
                    UI.UIDispatcher.Instance.OnRefreshTierPage.Invoke(m_cachedPage);
                }
            }
        }

        public override void update(float time, bool active)
        {
            base.update(time, active);

            Player player = Player.getPlayer(ELocation.Home);
            // The countdown runs only for the next level while its upgrade is in progress and the
            // grid is active, and redraws every 0.5 s.
            if (!m_owned && m_available && player.MechData.isUpgrading(Mech) && active)
            {
                m_timeout -= time;
                if (m_timeout <= 0)
                {
                    m_timeout = 0.5f;
                    float progress = 0f;
                    long timeLeft = player.MechData.getRemainingUpgradeTime(Mech, out progress);
                    string timestr = utils.TimeUtils.format(timeLeft);

                    UnityEngine.Transform fill = utils.UnityUtils.getTransform(Layer, "Sprite Filled");
                    UISprite filler = fill.GetComponent<UISprite>();
                    // The fill shows the time left, capped just below full; for example progress
                    // 0.4 gives 0.6.
                    filler.fillAmount = UnityEngine.Mathf.Min(0.99f, 1 - progress);
                    utils.NGUIUtils.setLabel(Layer, "Label", timestr);
                }
            }
        }

        private void onPopupClosed()
        {
        }

        private void onUpgradeStarted(Mech mech)
        {
            Engine.audio.AudioManager.Instance.queue("researchPurchase", 0);
            // Running init again redraws the button in the Upgrading colour now that the upgrade
            // has started.
            init();
        }
    }
}
