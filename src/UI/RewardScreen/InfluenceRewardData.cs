/*
 * Animates the influence bar on the reward screen. The player's current resource 2 already
 * includes the gain, so the start value is found by subtracting possibleInfluence. The bar is
 * scaled against that end value, not against a cap. AddAmount builds up the gain without any
 * clamp. UpdateInfluenceProgress draws the current value, and OnSkip jumps to the end value with a
 * full bar.
 */
using world;
using UnityEngine;

namespace UI.RewardScreen
{
    public class InfluenceRewardData : RewardData
    {
        private float m_influenceStartValue;
        private float m_influenceEndValue;

        private float m_influenceAddValue;

        private UISprite m_influenceProgressBar;
        private UILabel m_influenceLabel;

        public InfluenceRewardData(Transform parent, float possibleInfluence) : base(parent)
        {
            var influence = parent.FindChild("StatsWindow").FindChild("Influence").gameObject;
            m_influenceProgressBar = influence.transform.FindChild("Fill").GetComponent<UISprite>();
            m_influenceLabel = influence.transform.FindChild("Label").GetComponent<UILabel>();
            // m_influenceStartValue is still its default 0 at this point, so the label starts at
            // "0" until UpdateInfluenceProgress or OnSkip rewrites it.
            m_influenceLabel.text = m_influenceStartValue.ToString();

            m_influenceProgressBar.fillAmount = 0;

            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            float playerInfluence = player.getResource(2);

            InitInfluence(playerInfluence - possibleInfluence, possibleInfluence);
        }

        public void UpdateInfluenceProgress()
        {
            // Example: player 1200, possible 200 gives start 1000 and end 1200. A gain of 100 then
            // draws 1100 / 1200, about 0.92. An end value of 0 yields NaN or Infinity.
            m_influenceProgressBar.fillAmount = (m_influenceStartValue + m_influenceAddValue) / m_influenceEndValue;
            m_influenceLabel.text = Localizer.formatNumber((int)(m_influenceStartValue + m_influenceAddValue));
        }

        void InitInfluence(float current, float influencePossible)
        {

            m_influenceStartValue = current;
            m_influenceEndValue = current + influencePossible;

            m_influenceAddValue = 0;
        }

        public override void AddAmount(float amount)
        {
            m_influenceAddValue += amount;
        }

        public override void OnSkip()
        {
            // Sets the gain to the full difference so a later UpdateInfluenceProgress call draws
            // the same end state.
            m_influenceAddValue = m_influenceEndValue - m_influenceStartValue;
            m_influenceProgressBar.fillAmount = 1;
            m_influenceLabel.text = Localizer.formatNumber((int)m_influenceEndValue);
        }
    }
}
