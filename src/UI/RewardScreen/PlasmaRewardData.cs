/*
 * Animates the phazon row of the reward screen, using the same pattern as CreditsRewardData but
 * reading index 0 of the loot, starting-resource and cap arrays. The private InitPlasma stores
 * start, cap and the cap-clamped end value. The public InitPlasma paints the start fill, the full
 * "possible" backdrop and a "+0" carrot. AddAmount builds up looted phazon without passing the
 * cap, UpdatePhazonProgress redraws the increase fill and carrot, and OnSkip jumps to the clamped
 * end value.
 */
using UI;
using utils;
using UnityEngine;

namespace UI.RewardScreen
{
    public class PlasmaRewardData : RewardData
    {
        private float m_plasmaStart;
        private float m_plasmaEnd;
        private float m_plasmaAdd;
        private float m_plasmaCap;

        private UISprite m_phazonStartProgressBar;
        private UISprite m_phazonPossibleProgressBar;
        private UISprite m_phazonIncreaseProgressBar;
        private UILabel m_plasmaAddLabel;

        private GameObject m_phazonCarrot;

        public PlasmaRewardData(Transform parent, int[] attackerLoot, int[] startingResources, int[] resourceCaps):base(parent)
        {
            GameObject phazon = parent.FindChild("StatsWindow").FindChild("Phazon").gameObject;
            m_phazonStartProgressBar = phazon.transform.FindChild("Start").GetComponent<UISprite>();
            m_phazonPossibleProgressBar = phazon.transform.FindChild("Possible").GetComponent<UISprite>();
            m_phazonIncreaseProgressBar = phazon.transform.FindChild("Increase").GetComponent<UISprite>();
            m_phazonCarrot = m_phazonIncreaseProgressBar.transform.FindChild("Carrot").gameObject;
            m_plasmaAddLabel = m_phazonCarrot.GetComponentInChildren<UILabel>();

            float lootedPlasma = attackerLoot[0];
            float plasmaCap = resourceCaps[0];
            InitPlasma(startingResources[0], plasmaCap, lootedPlasma);
        }

        private void InitPlasma(float start, float cap, float lootedPlasma)
        {
            m_plasmaStart = start;
            // Example: start 1500, loot 800, cap 2000 gives end 2000, so OnSkip labels the gain
            // +500.
            m_plasmaEnd = Mathf.Min(start + lootedPlasma, cap);
            m_plasmaCap = cap;
            m_plasmaAdd = 0;
        }

        public void InitPlasma()
        {
            m_phazonStartProgressBar.fillAmount = m_plasmaStart / m_plasmaCap;
            m_phazonPossibleProgressBar.fillAmount = 1;
            // The increase bar starts exactly on top of the start bar, so only new phazon shows as
            // extra fill.
            m_phazonIncreaseProgressBar.fillAmount = m_phazonStartProgressBar.fillAmount;
            m_plasmaAddLabel.text = "+0";
            SetCarrotPosition(m_phazonIncreaseProgressBar, m_phazonCarrot.gameObject, false);
        }

        public void UpdatePhazonProgress()
        {
            m_phazonIncreaseProgressBar.fillAmount = (m_plasmaStart + m_plasmaAdd) / m_plasmaCap;
            // The gain is truncated to int before formatting as resource type 0.
            m_plasmaAddLabel.text = "+" + TextUtils.getResourceString(0, (int)m_plasmaAdd);
            SetCarrotPosition(m_phazonIncreaseProgressBar, m_phazonCarrot, false);
        }

        public override void OnSkip()
        {
            m_phazonIncreaseProgressBar.fillAmount = m_plasmaEnd / m_plasmaCap;
            m_plasmaAddLabel.text = "+" + TextUtils.getResourceString(0, (int)(m_plasmaEnd - m_plasmaStart));
            SetCarrotPosition(m_phazonIncreaseProgressBar, m_phazonCarrot, false);
        }

        public override void AddAmount(float amount)
        {
            m_plasmaAdd += amount;

            // Clamps so start plus gain equals the cap at most. Example: start 1900 with a gain of
            // 150 is 50 over, so the gain becomes 100.
            if(m_plasmaStart + m_plasmaAdd > m_plasmaCap)
            {
                m_plasmaAdd -= ((m_plasmaStart + m_plasmaAdd) - m_plasmaCap);
            }
        }
    }
}
