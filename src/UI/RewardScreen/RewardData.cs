/*
 * Base for the reward-screen bar animators. OnSkip and AddAmount do nothing here and are
 * overridden by the subclasses. SetCarrotPosition moves a marker to the edge of a sprite's fill.
 */
using UnityEngine;

namespace UI.RewardScreen
{
    public class RewardData
    {

        public RewardData(Transform parent)
        {
            
        }

        public virtual void OnSkip()
        {

        }

        public virtual void AddAmount(float amount)
        {

        }

        /// <summary>
        /// Places the carrot horizontally at the fill edge, measured from the bar's center.
        /// Example: width 200 and fill 0.25 give 50 - 100 = -50. Vertically it sits half the bar's
        /// height plus 8 above the bar, or below it when flipped. A NaN fill is first reset to 0.
        /// </summary>
        public void SetCarrotPosition(UISprite progressBar, GameObject carrot, bool isFlipped)
        {
            if (float.IsNaN(progressBar.fillAmount))
            {
                progressBar.fillAmount = 0;
            }
            carrot.transform.localPosition = new Vector3(progressBar.width * progressBar.fillAmount - progressBar.width / 2,
                                                        (isFlipped ? -progressBar.height / 2 - 8 : progressBar.height / 2 + 8),
                                                         carrot.transform.localPosition.z);
        }
    }
}
