/*
 * Builds the popup for premium-product promotions on top of the shared promo setup. After the base
 * handler fills the title, timer and purchase button, it points the purchase button at
 * openIAPShop, hides the discount badge, shows the bonus badge with the promotion's bonus splash,
 * and fills the header and subheader. It then spawns one 3D display model under the popup with the
 * item camera switched on. Destroy switches that camera off again, but only when the model list
 * was created.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace world.ui
{
    public class PremiumProductPromoIntroHandler : PromoIntroHandler
    {
        /// <summary>
        /// Created by createDisplayObject; a non-null list also tells Destroy that the item camera
        /// was switched on.
        /// </summary>
        private List<GameObject> m_displayObjects;

        public PremiumProductPromoIntroHandler() : base()
        {
        }
        public override void initPrefab(Platform.Promotion promotion, Transform promoTransform)
        {   
            base.initPrefab(promotion, promoTransform);

            // Registered after base.initPrefab, which set a click on this same button to
            // onPopupButton.
            NGUIUtils.setClick(promoTransform.gameObject, "Button Purchase", openIAPShop);

            Transform discountIndicator = promoTransform.gameObject.getTransform("Discount");
            Transform bonusIndicatorTransform = promoTransform.gameObject.getTransform("Bonus");
            if(discountIndicator != null)
            {
                discountIndicator.gameObject.SetActive( false );
            }

            if(bonusIndicatorTransform != null)
            {
                bonusIndicatorTransform.gameObject.SetActive( true );
                // A missing splash becomes an empty label rather than null. Unlike the rig-skins
                // handler, this badge stays visible even when the text is empty.
                NGUIUtils.setLabel(bonusIndicatorTransform.gameObject, "Label Percent", m_promotion.getLocalizedSplash("bonussplash") ?? string.Empty);
            }

            NGUIUtils.setLabel(promoTransform.gameObject, "Label Header", m_promotion.getLocalizedMessage("headline") ?? string.Empty);
            NGUIUtils.setLabel(promoTransform.gameObject, "Label Subheader", m_promotion.getLocalizedMessage("subheader") ?? string.Empty);

            // Runs last, after all labels are filled; the model goes under the same popup root.
            createDisplayObject(promoTransform);
        }
        //////////////////////////////
        // display
        //////////////////////////////
        private void createDisplayObject(Transform promoTransform)
        {
            Object template = null;
            m_displayObjects = new List<GameObject>();

            NGUIUtils.enableItemCamera(true, true);

            float scaleOffset = 35;

            template = TemplateCache.getTemplate("Resources/Prefabs/Influence_06");
            if (template != null)
            {
                // Nothing is spawned when the template is not cached, and the list then stays
                // empty.
                GameObject newItem = (GameObject)Object.Instantiate(template);
                UnityUtils.SetLayer(newItem, NGUIUtils.LAYER_FOREGROUND_OBJECT);
                // Parenting to the popup root means the model is destroyed together with the
                // popup's GameObject. The world position is zeroed before the local offset,
                // rotation and scale are applied.
                newItem.transform.parent = promoTransform;
                newItem.transform.position = Vector3.zero;
                newItem.transform.localPosition = new Vector3(160.0f, 37, 0);
                newItem.transform.rotation = Quaternion.identity;
                newItem.transform.localRotation = Quaternion.Euler(0, 180, 0);
                // Uniform scale of 35 taken from scaleOffset.
                newItem.transform.localScale = Vector3.one * scaleOffset;

                m_displayObjects.Add(newItem);
            }

            NGUIUtils.enableItemCamera(true, true);
        }

        private void openIAPShop()
        {
            // onPopupButton raises OnAction first, and the controller dismisses the popup on that,
            // so the popup closes before the IAP controller is created.
            onPopupButton();
            IAPController.Create(new IAPConfig());
        }

        public override void Destroy()
        {
            base.Destroy();
            if(m_displayObjects != null)
            {
                m_displayObjects = null;

                // Only switched off when createDisplayObject ran and switched it on.
                NGUIUtils.enableItemCamera(true, false);
            }
        }
    }
}
