/*
 * Animates the credits row of the reward screen. It uses three stacked sprites (start, possible,
 * increase) and a carrot label that follows the increase fill. The constructor reads index 1 of
 * the loot, starting-resource and cap arrays and stores the numbers through the private
 * InitCredits overload. The public InitCredits paints the initial state, and it must run before
 * the first UpdateCreditProgress so the bars and the "+0" label start in place. AddAmount builds
 * up the gain, clamped so start plus gain never passes the cap. OnSkip jumps to the clamped end
 * value.
 */
using UI;
using utils;
using UnityEngine;

namespace UI.RewardScreen
{
    public class CreditsRewardData : RewardData
    {
        private float m_creditsStart;
        private float m_creditsEnd;
        private float m_creditsAdd;
        private float m_creditsCap;

        private UISprite m_creditsStartProgressBar;
        private UISprite m_creditsPossibleProgressBar;
        private UISprite m_creditsIncreaseProgressBar;
        private UILabel m_creditsAddLabel;

        private GameObject m_creditsCarrot;

        public CreditsRewardData(Transform parent, int [] attackerLoot, int[] startingResources, int[] resourceCaps) : base(parent)
        {
            GameObject credits = parent.FindChild("StatsWindow").FindChild("Credits").gameObject;
            m_creditsStartProgressBar = credits.transform.FindChild("Start").GetComponent<UISprite>();
            m_creditsPossibleProgressBar = credits.transform.FindChild("Possible").GetComponent<UISprite>();
            m_creditsIncreaseProgressBar = credits.transform.FindChild("Increase").GetComponent<UISprite>();
            m_creditsCarrot = m_creditsIncreaseProgressBar.transform.FindChild("Carrot").gameObject;
            m_creditsAddLabel = m_creditsCarrot.GetComponentInChildren<UILabel>();

            float creditsCap = resourceCaps[1];
            float creditsPossible = attackerLoot[1];
            InitCredits(startingResources[1], creditsCap, creditsPossible);
        }

        void InitCredits(float start, float cap, float creditsPossible)
        {
            m_creditsStart = start;
            // Loot beyond the cap is dropped. Example: start 800, loot 500, cap 1000 gives end
            // 1000, so OnSkip shows +200, not +500.
            m_creditsEnd = Mathf.Min(start + creditsPossible, cap);
            m_creditsAdd = 0;
            m_creditsCap = cap;
        }

        public void InitCredits()
        {
            m_creditsStartProgressBar.fillAmount = m_creditsStart / m_creditsCap;
            // The possible bar is always full width, as a backdrop behind the start and increase
            // fills.
            m_creditsPossibleProgressBar.fillAmount = 1;
            m_creditsIncreaseProgressBar.fillAmount = m_creditsStartProgressBar.fillAmount;
            m_creditsAddLabel.text = "+0";
            SetCarrotPosition(m_creditsIncreaseProgressBar, m_creditsCarrot.gameObject, false);
        }

        public void UpdateCreditProgress()
        {
            // Fill is relative to the cap. If the cap is 0 this is NaN, which SetCarrotPosition
            // then resets to 0.
            m_creditsIncreaseProgressBar.fillAmount = (m_creditsStart + m_creditsAdd) / m_creditsCap;

            // The int cast truncates the running gain, so 99.7 displays as 99.
            m_creditsAddLabel.text = "+" + TextUtils.getResourceString(1, (int)m_creditsAdd);
            SetCarrotPosition(m_creditsIncreaseProgressBar, m_creditsCarrot, false);
        }

        public override void OnSkip()
        {
            m_creditsIncreaseProgressBar.fillAmount = m_creditsEnd / m_creditsCap;
            m_creditsAddLabel.text = "+" + TextUtils.getResourceString(1, (int)(m_creditsEnd - m_creditsStart));
            SetCarrotPosition(m_creditsIncreaseProgressBar, m_creditsCarrot, false);
        }

        public override void AddAmount(float amount)
        {
            m_creditsAdd += amount;

            // Removes the overshoot. Example: start 900, cap 1000 and a running gain of 150 gives
            // an excess of 50, leaving a gain of 100.
            if (m_creditsStart + m_creditsAdd > m_creditsCap)
            {
                m_creditsAdd -= ((m_creditsStart + m_creditsAdd) - m_creditsCap);
            }
        }
    }
}
