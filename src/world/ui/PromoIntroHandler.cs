/*
 * Holds the popup behaviour shared by all promotion handlers and is also used as the default
 * handler. initPrefab stores the promotion and the popup root, fills the title, sets up the
 * countdown and wires the purchase button. Update then refreshes the countdown each frame.
 * Subclasses override getPrefab, initPrefab and Destroy, and route their buttons through
 * onPopupButton, which raises OnAction so the controller can close the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace world.ui
{
    public class PromoIntroHandler
    {
        /// <summary>
        /// 365 × 24 × 3600 seconds; events lasting at least this long show no countdown.
        /// </summary>
        public const long ONE_YEAR_SECONDS = 31536000;

        public delegate void OnPopupAction();
        /// <summary>
        /// Raised by onPopupButton; the controller subscribes its dismiss method and clears this in
        /// close.
        /// </summary>
        public OnPopupAction OnAction;

        private const string TIMER_VALUE_SUB = "value";
        private UILabel m_endsInLabel;

        protected Platform.Promotion m_promotion;
        protected Transform m_promoTransform;
        /// <summary>
        /// Substitution map for the localized time-remaining text: one entry under TIMER_VALUE_SUB,
        /// rewritten every frame.
        /// </summary>
        private Dictionary<string, string> m_timerSubs;


        public virtual void initPrefab(Platform.Promotion promotion, Transform promoTransform)
        {
            m_promotion = promotion;
            m_promoTransform = promoTransform;

            NGUIUtils.setLabel(promoTransform.gameObject, "Label Title", promotion.getLocalizedTitle());
            // SetupTimer reads m_promotion and m_promoTransform, so they must be assigned first.
            SetupTimer();

            Transform purchaseBtn = promoTransform.gameObject.getTransform ("Button Purchase");
            string btnText = promotion.getLocalizedMessage("buttontext");
            // Empty button text leaves the prefab's own label in place.
            if(purchaseBtn != null && string.IsNullOrEmpty(btnText) == false)
            {
                NGUIUtils.setLabel(purchaseBtn.gameObject, "Label", btnText);
            }
            NGUIUtils.setClick(promoTransform.gameObject, "Button Purchase", onPopupButton);
        }

        /// <summary>
        /// Shows the time left on the promotion's timer labels, or hides them, as the promotion
        /// asks.
        /// </summary>
        protected void SetupTimer()
        {
            Platform.Promotion promotion = m_promotion;
            Transform promoTransform = m_promoTransform;

            // For example, a 7-day event lasts 604800 seconds, which is less than 31536000, so it
            // is shown; other promotion types never show a timer.
            bool showTimer = promotion.type == Platform.Promotion.EPromoType.EventOverTime && (promotion.endTime - promotion.startTime) < ONE_YEAR_SECONDS;

            Transform timerLabel = promoTransform.gameObject.getTransform("Label Timer");
            if (timerLabel != null)
            {
                // The label is kept even when hidden; Update's guard then checks the component's
                // enabled flag.
                m_endsInLabel = timerLabel.gameObject.GetComponent<UILabel>();
                m_endsInLabel.gameObject.SetActive(showTimer);
            }

            m_timerSubs = new Dictionary<string, string>() { { TIMER_VALUE_SUB, string.Empty } };

            Transform timerHeaderLabel = promoTransform.gameObject.getTransform ("Label TimerHeader");
            if (timerHeaderLabel != null)
            {
                if (showTimer)
                {
                    NGUIUtils.setLabel(promoTransform.gameObject, "Label TimerHeader", Localizer.lookup("ui", "promo_timerHeader"));
                }
                timerHeaderLabel.gameObject.SetActive(showTimer);
            }
        }

        public virtual void Update()
        {
            if (m_endsInLabel == null || !m_endsInLabel.enabled)
            {
                return;
            }

            // Clamped so that once the end time has passed the label shows zero instead of a
            // negative value.
            long remainingSeconds = Math.Max(0, m_promotion.endTime - TimeUtils.getServerTime());

            m_timerSubs[TIMER_VALUE_SUB] = TimeUtils.format(remainingSeconds);
            m_endsInLabel.text = Localizer.lookup("ui", "iap_timeRemaining", m_timerSubs);
        }

        public virtual string getPrefab(Platform.Promotion promotion)
        {
            return "UI/Game/PromoPopup";
        }

        protected virtual void onPopupButton()
        {
            if(OnAction != null)
            {
                OnAction();
            }
        }

        /// <summary>
        /// Does nothing in the base; subclasses release what they created.
        /// </summary>
        public virtual void Destroy()
        {
        }
    }
}
