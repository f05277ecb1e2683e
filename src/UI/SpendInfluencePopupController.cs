/*
 * Popup controller that shows the current influence cost in its description and refreshes it on
 * each timer-message broadcast. Once the cost reaches zero, it runs the second button's handler
 * instead of showing the text.
 */
using UnityEngine;
using utils;
using world.ui.mechbay;

namespace UI
{
    public class SpendInfluencePopupController : Engine.PopupController
    {
        private RepairUtils.OnGetCost m_onGetCost;
        private string m_locale;

        private float m_timeout;

        public SpendInfluencePopupController()
        {
        }

        public override void initFromLayer(Engine.PopupLayer layer)
        {
            base.initFromLayer(layer);
            m_onGetCost = (layer as SpendInfluenceQueryPopupLayer).OnGetCost;
            // Keeps the original Desc as the lookup key, so each refresh rebuilds the text from
            // that key and not from the message already substituted.
            m_locale = Desc;
            updateMessage();
        }

        protected override void Start()
        {
            UIDispatcher.Instance.OnUpdateTimerMessage += updateMessage;
            base.Start();
        }

        protected override void OnDestroy()
        {
            UIDispatcher.Instance.OnUpdateTimerMessage -= updateMessage;
            base.OnDestroy();
        }

        public void updateMessage()
        {
            int[] cost = m_onGetCost();
            int infCost = cost[2];
            if (infCost == 0)
            {
                OnButton02Clicked();
            }
            else
            {
                Desc = Localizer.lookup(m_locale, Localizer.sub("value", infCost.ToString()));
                setDesc();
            }

        }
    }
}
