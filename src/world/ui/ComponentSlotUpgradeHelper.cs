/*
 * Carries out a click on a component-slot button using the data packed in HelperData. While
 * research time is still running, it opens the bypass (bribe) prompt through RepairUtils.
 * Otherwise it builds an InfoVertical screen with a ComponentSlotUpgradeController. Results come
 * back through OnUnlock or OnComplete, each raised only on success and only when set.
 */
using static world.UserSerialization;
using world.ui.mechbay;

namespace world.ui
{
    public class ComponentSlotUpgradeHelper
    {
        public class HelperData
        {
            public int LevelIndex;
            public Mech Mech;
            public settings.BalanceSettings.LoadoutSlot Slot;
            public bool Owned;
            public bool TypeUnlocked;
            public bool MechAvailable;
            public bool SlotAvailable;
        }

        public delegate void NoParamCallback();

        public NoParamCallback OnUnlock;
        public NoParamCallback OnComplete;
        private HelperData m_data;

        public ComponentSlotUpgradeHelper(HelperData data)
        {
            m_data = data;
        }

        public void activateComponentSlot()
        {
            Player player = Player.getPlayer(ELocation.Home);
            float progress = 0f;
            // Any remaining time means the upgrade is already running, so the only thing left to
            // offer is paying to skip it.
            if (player.Research.getRemainingUpgradeTime(m_data.Slot, m_data.Mech.Id, m_data.LevelIndex, out progress) > 0)
            {
                // Registering this method lets the bribe flow start the same check again, for
                // example once the player can afford it.
                RepairUtils.RetryCallback = activateComponentSlot;
                // No mech list is passed. The prompt text depends on whether this is a slot unlock
                // (LevelIndex < 0) or a level upgrade.
                RepairUtils.bribeUpgrades(null, m_data.LevelIndex < 0 ? "notices:tierscreen_bypassSlotUnlockQuery" : "notices:tierscreen_bypassSlotUpgradeQuery", onGetBribeCost, onBribeComplete, ui.mechbay.ResearchBay.getTarget());
                return;
            }

            UnityEngine.GameObject screen = utils.NGUIUtils.Create("UI/Game/InfoVertical", 1);
            screen.layer = utils.NGUIUtils.LAYER_UI;
            ComponentSlotUpgradeController controller = screen.AddComponent<ComponentSlotUpgradeController>();
            controller.Screen = screen;
            controller.Slot = m_data.Slot;
            controller.LevelIndex = m_data.LevelIndex;
            controller.Mech = m_data.Mech;
            controller.OnUnlock = onUnlock;
            controller.Owned = m_data.Owned;
            controller.TypeUnlocked = m_data.TypeUnlocked;
            controller.SlotAvailable = m_data.SlotAvailable;
            controller.MechAvailable = m_data.MechAvailable;

            // An unlock has no SlotLevel, so the controller gets one only for an upgrade index.
            if (m_data.LevelIndex >= 0)
            {
                controller.SlotLevel = m_data.Slot.Levels[m_data.LevelIndex];
            }
        }

        /// <summary>
        /// A failed or cancelled unlock leaves the caller's button unchanged.
        /// </summary>
        private void onUnlock(bool success)
        {
            if (success)
            {
                if (OnUnlock != null) OnUnlock();
            }
        }

        private void onBribeComplete(bool success)
        {
            if (success)
            {
                if (OnComplete != null) OnComplete();
            }
        }

        private int[] onGetBribeCost()
        {
            Player player = Player.getPlayer(ELocation.Home);
            float progress = 0f;
            // The remaining time is read again when the cost is asked for, so the price follows
            // the live countdown. It is narrowed to int before the cost lookup.
            long timeLeft = player.Research.getRemainingUpgradeTime(m_data.Slot, m_data.Mech.Id, m_data.LevelIndex, out progress);
            int cost = settings.Settings.mechUpgradeBribeCosts((int) timeLeft);
            return utils.CostUtils.createCosts(cost);
        }
    }
}
