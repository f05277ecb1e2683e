/*
 * Keeps a resource panel in sync with the home-location Player. The constructor finds three
 * resource labels, an XP label, an optional power-cells widget and three sliders under the given
 * parent, then calls OnPlayerUpdated once. OnPlayerUpdated reloads the caps from Settings and
 * writes the labels and slider fills. Slider 0 shows battle XP, and sliders 1 and 2 show resources
 * 0 and 1 as fractions of their caps. The caps live in static fields, so every instance shares
 * them, and CanCollect also overwrites them. After Dispose the arrays are null, so OnPlayerUpdated
 * must not be called again.
 */
using settings;
using utils;
using world;
using UnityEngine;

namespace UI
{
    internal class PlayerResources
    {
        private UILabel[]       m_resourceLabels;
        private Transform[]     m_resourceUI;
        private UISlider[]      m_sliders;
        private UILabel         m_battleXpLabel;
        private UILabel         m_powerCellsLabel;

        /// <summary>
        /// Shared by all instances and replaced on each CanCollect or OnPlayerUpdated call, so the
        /// caps always reflect the latest Settings.getResourceCaps result.
        /// </summary>
        private static int[]    m_resourceCaps;
        private static int      m_lastXpCap;

        public PlayerResources(Transform parent)
        {
            m_resourceUI     = new Transform[3];
            m_resourceLabels = new UILabel[3];
            m_sliders        = new UISlider[3];

            //Resources
            Transform phazonTrans      = UnityUtils.getTransform(parent.gameObject, "Label PlayerPhazon");
            Transform creditsTrans     = UnityUtils.getTransform(parent.gameObject, "Label PlayerCredits");
            Transform meritTrans       = UnityUtils.getTransform(parent.gameObject, "Label PlayerMerits");

            Transform xpTrans          = UnityUtils.getTransform(parent.gameObject, "XP");
            m_battleXpLabel            = xpTrans.gameObject.GetComponentInChildren<UILabel>();

            Transform powerCellsTrans  = UnityUtils.getTransform(parent.gameObject, "PowerCells");
            // The power-cells widget is optional. It is wired up only when
            // ClientSettings.POWER_CELLS is on and tutorial step 17 is done. Otherwise it is
            // hidden and m_powerCellsLabel stays null, which OnPlayerUpdated checks for.
            if(powerCellsTrans != null)
            {
                if (ClientSettings.POWER_CELLS)
                {
                    Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                    if(player.TutorialData.isDone(17))
                    {
                        m_powerCellsLabel = powerCellsTrans.gameObject.GetComponentInChildren<UILabel>();
                        UnityUtils.addPowerCellIcon(powerCellsTrans, "Sprite");
                        NGUIUtils.setClick(powerCellsTrans.gameObject, onPurchasePowerCells, true);
                    } 
                    else
                    {
                        powerCellsTrans.gameObject.SetActive(false);
                    }
                }
                else
                {
                    powerCellsTrans.gameObject.SetActive(false);
                }
            }

            // Array slots follow the resource type numbers passed to Player.getResource: 0 for
            // phazon, 1 for credits and 2 for merits.
            m_resourceLabels[0] = phazonTrans.gameObject.GetComponent<UILabel>();
            m_resourceUI[0] = m_resourceLabels[0].transform;

            m_resourceLabels[1] = creditsTrans.gameObject.GetComponent<UILabel>();
            m_resourceUI[1] = m_resourceLabels[1].transform;

            m_resourceLabels[2] = meritTrans.gameObject.GetComponent<UILabel>();
            m_resourceUI[2] = m_resourceLabels[2].transform;

            //Sliders
            m_sliders    = new UISlider[3];
            m_sliders[0] = xpTrans.GetComponentInChildren<UISlider>();
            m_sliders[1] = UnityUtils.getTransform(parent.gameObject, "Phazon").GetComponentInChildren<UISlider>();
            m_sliders[2] = UnityUtils.getTransform(parent.gameObject, "Credits").GetComponentInChildren<UISlider>();

            // Fills the panel right away so it does not show placeholder values until the first
            // update.
            OnPlayerUpdated();
        }

        /// <summary>
        /// Refreshes the shared caps and returns true only while the amount is strictly below the
        /// cap. For example, 2000 with a cap of 2000 gives false. resourceType must be a valid
        /// index into the caps array.
        /// </summary>
        public bool CanCollect(int resourceType)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            Settings.getResourceCaps(out m_resourceCaps, out m_lastXpCap);

            return player.getResource(resourceType) < m_resourceCaps[resourceType];
        }

        /// <summary>
        /// Writes the label for a resource, then sets the slider at resource + 1. For resource 2
        /// that index is 3, which fails the length check, so merits get a label but no bar.
        /// Example: amount 500 with cap 2000 gives 0.25.
        /// </summary>
        private void SetResourceSlider(int resource, int[] resourceCaps)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            float amount  = player.getResource(resource);

            if (m_resourceLabels[resource] != null)
            {
                m_resourceLabels[resource].text = TextUtils.getResourceString(resource, amount);
            }

            int sliderIndex = resource + 1;

            if (sliderIndex < m_sliders.Length && m_sliders[sliderIndex] != null)
            {
                // This is float division, so a cap of 0 gives Infinity or NaN rather than an
                // exception.
                float cap   = resourceCaps[resource];
                float ratio = amount / cap;
                m_sliders[sliderIndex].value = ratio;
            }
        }

        /// <summary>
        /// Caps must be loaded before the three SetResourceSlider calls and the XP ratio, which all
        /// read them.
        /// </summary>
        public void OnPlayerUpdated()
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);

            //battle XP & level
            Settings.getResourceCaps(out m_resourceCaps, out m_lastXpCap);

            SetResourceSlider(0, m_resourceCaps);
            SetResourceSlider(1, m_resourceCaps);
            SetResourceSlider(2, m_resourceCaps);

            m_battleXpLabel.text   = Localizer.formatNumber(player.Tier.Points, "N0");
            // The float cast avoids integer division. For example, 300 points with m_lastXpCap
            // 1200 gives 0.25, where int division would give 0.
            m_sliders[0].value     = player.Tier.Points/(float)m_lastXpCap;

            if (m_powerCellsLabel != null)
                m_powerCellsLabel.text = player.inventoryCount("powerCell").ToString();
        }

        /// <summary>
        /// Only drops references and does not destroy any GameObjects. Any later call that indexes
        /// the nulled arrays throws.
        /// </summary>
        public void Dispose()
        {
            m_sliders          = null;
            m_resourceLabels   = null;
            m_resourceUI       = null;
            m_battleXpLabel    = null;
            m_powerCellsLabel  = null;
        }


        /// <summary>
        /// Click handler for the power-cells widget. It is registered only when that widget is
        /// enabled.
        /// </summary>
        private void onPurchasePowerCells()
        {
            world.ui.PowerCellStoreController.Create();
        }
    }
}
