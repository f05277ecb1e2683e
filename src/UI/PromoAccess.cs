/*
 * Drives the "Promo" button under the HUD's top-right anchor. The parameterless update asks
 * PromoManager for the next promotion with a game item, skipping the id held in m_ignore. If one
 * is found it shows the button and decides whether a countdown is shown; if not, it hides the
 * button. The method reruns whenever UIDispatcher raises OnPromosUpdated. The per-frame
 * update(float) rewrites the countdown label every 1.5 seconds from server time. Call dispose to
 * unsubscribe from the dispatcher.
 */
using utils;
using Platform;
using UI;
using UnityEngine;

namespace UI
{
    public class PromoAccess
    {
        private Transform       m_trans;

        private Promotion       m_promotion;
        private float           m_timerTimeout;
        private string          m_ignore;

        public PromoAccess()
        {
            Transform target = UnityUtils.getTransform(NGUIUtils.HUD, "AnchorTopRight");
            m_trans = UnityUtils.getTransform(target.gameObject, "Promo");
            UIDispatcher.Instance.OnPromosUpdated += onPromosUpdated;
            update();
        }

        public void dispose()
        {
            UIDispatcher.Instance.OnPromosUpdated -= onPromosUpdated;
            m_trans = null;
        }

        /// <summary>
        /// The countdown runs only while m_timerTimeout is positive. Because the parameterless
        /// update sets it to 0.001, the first label refresh happens on the next tick.
        /// </summary>
        public void update(float time)
        {
            if (m_timerTimeout > 0.0f && m_promotion != null)
            {
                m_timerTimeout -= time;
                if (m_timerTimeout <= 0.0f)
                {
                    m_timerTimeout = 1.5f;
                    long now = TimeUtils.getServerTime();
                    // Remaining seconds are clamped at zero, so an expired promotion shows zero
                    // instead of a negative time.
                    long dif = Mathf.Max(0, (int)(m_promotion.endTime - now));
                    NGUIUtils.setLabel(m_trans.gameObject, "Label", TimeUtils.format(dif));
                }
            }
        }

        private void update()
        {
            m_promotion = PromoManager.getNextPromotionWithGameItem(m_ignore);
            if (m_promotion != null)
            {                
                m_trans.gameObject.SetActive(true);
                long span = m_promotion.endTime - m_promotion.startTime;
                // 31536000 seconds is 365 days. Longer promotions get timeout 0, which hides Label
                // and Pane and keeps update(float) from ever refreshing them.
                if (span < 31536000)    //more than a year is invalid.
                {
                    m_timerTimeout = 0.001f;
                }
                else
                {
                    m_timerTimeout = 0.0f;
                }
                Transform t;
                t = UnityUtils.getTransform(m_trans.gameObject, "Label");
                t.gameObject.SetActive(m_timerTimeout > 0);
                t = UnityUtils.getTransform(m_trans.gameObject, "Pane");
                t.gameObject.SetActive(m_timerTimeout > 0);
                t = UnityUtils.getTransform(m_trans.gameObject, "Quad");
                NGUIUtils.setClick(m_trans.gameObject, onClicked, true);
            }
            else
            {
                m_trans.gameObject.SetActive(false);
            }            
        }

        private void onClicked()
        {
            // Queries again instead of using m_promotion, so the click reflects the current
            // m_ignore.
            Promotion promo = PromoManager.getNextPromotionWithGameItem(m_ignore);
            UIDispatcher.Instance.OnDisplayPromo.Invoke(promo);
        }        

        private void onPromosUpdated(object data)
        {
            // The event payload, when present, is the string passed to PromoManager as the id to
            // skip.
            m_ignore = data == null? null : (string)data;
            update();
        }
    }
}
