/*
 * Shows one research-tree button for either unlocking a mech's component slot (LevelIndex -1) or
 * upgrading it to a given slot level, and reacts to clicks on it. init colours and labels the
 * button from the player's home research data and the static focus fields of MechUpgradeGrid.
 * clicked hands the work to a new ComponentSlotUpgradeHelper built from m_data, which calls back
 * into init after an unlock or into complete after a paid bypass. update redraws the countdown
 * every half second, and complete plays the charge-up effect and holds
 * MechUpgradeGrid.IS_ANIMATING_UPGRADE true for 0.5 s.
 */
using System;
using static world.UserSerialization;
using Game;
using world.ui.mechbay;

namespace world.ui
{
    internal class ComponentSlotUpgradeHandler : ComponentSlotHandler
    {
        /// <summary>
        /// -1 marks the slot-unlock button; 0 or more indexes Slot.Levels. The level number shown
        /// and compared is LevelIndex + 2, so -1 gives 1 and index 0 gives 2.
        /// </summary>
        public int LevelIndex;
        private units.AbilityChargeUp m_chargeUp;
        private float m_timeout;
        private ComponentSlotUpgradeHelper.HelperData m_data;
        private ComponentSlotUpgradeHelper m_upgradeHelper;

        public ComponentSlotUpgradeHandler
                (UnityEngine.GameObject button, TierPage page, bool owned, bool typeUnlocked, bool mechAvailable, bool slotAvailable)
            : base(button, page)
        {
            // The four availability flags are kept here so clicked can fill in the rest of the
            // same object and pass it to the helper.
            m_data = new ComponentSlotUpgradeHelper.HelperData() {
                Owned = owned,
                TypeUnlocked = typeUnlocked,
                MechAvailable = mechAvailable,
                SlotAvailable = slotAvailable
            };
        }

        public override void init()
        {
            base.init();
            if (m_disposed) return;

            string uiname = getName(Slot.Name, LevelIndex + 2);
            Player player = Player.getPlayer(ELocation.Home);
            float progress = 0f;
            // The button counts as upgrading only while some research time is left; progress is
            // not needed here.
            bool upgrading = player.Research.getRemainingUpgradeTime(Slot, Mech.Id, LevelIndex, out progress) > 0;

            setIcon("ic_" + Slot.Name + (m_data.Owned ? "_Normal" : "_Empty"), m_data.Owned, m_data.SlotAvailable && m_data.MechAvailable);
            // Upgrading outranks Owned, which outranks Available, which needs both slot and mech
            // to be available. For example, an owned slot that is still counting down is drawn as
            // Upgrading.
            TierPage.EColor c = upgrading ? TierPage.EColor.Upgrading : m_data.Owned ? TierPage.EColor.Owned : (m_data.SlotAvailable && m_data.MechAvailable) ? TierPage.EColor.Available : TierPage.EColor.Unavailable;
            Layer = m_page.color(Button.transform, c).gameObject;

            // Zero makes the first active update refresh the countdown at once.
            m_timeout = 0f;

            activateLabel(true);
            utils.NGUIUtils.setLabel(Button, "Label", uiname, TierGrid.textColor(c));

            // A set slot-type focus highlights only that type's unlock button (LevelIndex < 0).
            // Only when no type is set is the component-template focus tried, and it matches the
            // button whose level number LevelIndex + 2 equals the template's RequiredSlotLevel.
            if (MechUpgradeGrid.FocusComponentSlotType != null)
            {
                if (MechUpgradeGrid.FocusComponentSlotType == Slot.Name && LevelIndex < 0)
                {
                    addZing();
                }
            }
            else 
            {
                settings.ComponentTemplate fcst = MechUpgradeGrid.FocusComponentSlot;
                if (fcst != null && fcst.Type.Equals(Slot.Name) && fcst.RequiredSlotLevel == LevelIndex + 2) {
                    addZing();
                }
            }
            // complete plays this component, so it must exist before any upgrade can finish.
            m_chargeUp = Button.AddComponent<units.AbilityChargeUp>();
        }

        /// <summary>
        /// An upgrade button owns only its own SlotLevel, and an unlock button owns only the whole
        /// LoadoutSlot. Each overload falls back to the base class for the other kind of button.
        /// </summary>
        public override bool has(settings.BalanceSettings.SlotLevel slotLevel)
        {
            if (LevelIndex >= 0)
            {
                return slotLevel == Slot.Levels[LevelIndex];
            }
            return base.has(slotLevel);
        }

        public override bool has(settings.BalanceSettings.LoadoutSlot loadoutSlot)
        {
            if (LevelIndex < 0)
            {
                return loadoutSlot == Slot;
            }
            return base.has(loadoutSlot);
        }

        protected override void clicked()
        {
            if (!world.ui.mechbay.ResearchUnlockController.CanOpenResearchPopup())
            {
                return;
            }

            base.clicked();

            // The current LevelIndex, Mech and Slot are copied in at click time, because they are
            // set after construction.
            m_data.LevelIndex = LevelIndex;
            m_data.Mech = Mech;
            m_data.Slot = Slot;

            m_upgradeHelper = new ComponentSlotUpgradeHelper(m_data);
            // Running init again after a successful unlock redraws the button with its new state.
            m_upgradeHelper.OnUnlock = init;
            m_upgradeHelper.OnComplete = complete;
            m_upgradeHelper.activateComponentSlot();
        }

        public override void update(float time, bool active)
        {
            base.update(time, active);

            if (active)
            {
                // The countdown is refreshed every 0.5 s, not every frame, and only while the grid
                // is active.
                m_timeout -= time;
                if (m_timeout <= 0)
                {
                    m_timeout = 0.5f;
                    Player player = Player.getPlayer(ELocation.Home);
                    float progress = 0f;
                    long timeLeft = player.Research.getRemainingUpgradeTime(Slot, Mech.Id, LevelIndex, out progress);
                    if (timeLeft >= 0)
                    {
                        string timestr = utils.TimeUtils.format(timeLeft);
                        utils.NGUIUtils.setLabel(Layer, "Label", timestr);
                        UnityEngine.Transform fill = utils.UnityUtils.getTransform(Layer, "Sprite Filled");
                        UISprite filler = fill.GetComponent<UISprite>();
                        // The fill shows the time still left and never quite reaches full. For
                        // example, progress 0.25 gives 0.75, and progress 0 gives 1, which is
                        // capped to 0.99.
                        filler.fillAmount = UnityEngine.Mathf.Min(0.99f, 1 - progress);
                    }
                }
            }
        }

        private void complete()
        {
            // completeUpgrade is given true, and the refresh is held back by a 0.5 s callback, so
            // the charge-up effect can play in the meantime.
            m_chargeUp.Play(false);
            MechUpgradeGrid.IS_ANIMATING_UPGRADE = true;
            Player player = Player.getPlayer(ELocation.Home);
            player.Research.completeUpgrade(Slot, Mech.Id, LevelIndex, true);
            Engine.ProcessManager.instance.addCallback(0.5f, animationFinished);
        }

        private void animationFinished(object data)
        {
            // The flag is cleared before the player's research state is told about the finished
            // slot upgrade.
            MechUpgradeGrid.IS_ANIMATING_UPGRADE = false;
            Player player = Player.getPlayer(ELocation.Home);
            player.Research.informAboutComponentSlotUpgrade(Slot, LevelIndex);
        }
    }
}
