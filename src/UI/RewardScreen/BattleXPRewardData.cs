/*
 * Animates the XP bar on the reward screen. The constructor treats currentXp as the total after
 * the battle. It clamps the earned amount to the room below xpCap and sets the start point to
 * currentXp minus that amount. Example: currentXp 900, earned 300, cap 1000 gives earned min(100,
 * 300) = 100, start 800 and end 900. AddAmount builds up the animated gain, UpdateXPProgress draws
 * it, and OnSkip jumps straight to m_xpEnd.
 */
using UnityEngine;
using utils;

    namespace UI.RewardScreen
    {
        public class BattleXPRewardData : RewardData
        {
            private float m_xpStart;
            private float m_xpEnd;
            private float m_xpAdd;
            private float m_xpCap;

            private UISprite m_xpProgressBar;
            private UILabel m_xpLabel;

            public BattleXPRewardData(Transform parent, float xpEarned, float currentXp, float xpCap):base(parent)
            {
                GameObject xpGO         = parent.FindChild("StatsWindow").FindChild("XP").gameObject;
                m_xpProgressBar         = xpGO.transform.FindChild("Fill").GetComponent<UISprite>();
                m_xpLabel               = xpGO.transform.FindChild("Label").GetComponent<UILabel>();

                xpEarned = Mathf.Min(xpCap - currentXp, xpEarned);
                InitBattleXP(xpEarned, currentXp - xpEarned, xpCap);
            }

            public void UpdateXPProgress()
            {
                // The fill is measured against the cap, so the bar reaches full only at xpCap.
                m_xpProgressBar.fillAmount = (m_xpStart + m_xpAdd) / m_xpCap;
                m_xpLabel.text = Localizer.formatNumber((int)(m_xpStart + m_xpAdd));
            }

            private void InitBattleXP(float xpEarned, float currentXp, float xpCap)
            {
                m_xpStart              = currentXp;
                m_xpCap                = xpCap;

                m_xpAdd                = 0;
                m_xpEnd                = Mathf.Min(currentXp + xpEarned, xpCap);

                m_xpLabel.text          = Localizer.formatNumber((int)m_xpStart);
                m_xpProgressBar.fillAmount = m_xpStart / m_xpCap;
            }

            public override void AddAmount(float amount)
            {
                m_xpAdd += amount;
                // Limits the accumulated gain to the room between start and cap. In the example
                // above, adding 250 leaves m_xpAdd at 200.
                m_xpAdd = Mathf.Min(m_xpCap - m_xpStart, m_xpAdd);
            }

            public override void OnSkip()
            {
                m_xpProgressBar.fillAmount = m_xpEnd / m_xpCap;
                m_xpLabel.text = Localizer.formatNumber((int)m_xpEnd);
            }

        }
    }
