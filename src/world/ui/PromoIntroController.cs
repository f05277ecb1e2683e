/*
 * Opens a promotion popup and runs it until it is dismissed. Create picks a handler from the
 * promotion's action type and layout parameter, asks that handler for the prefab path,
 * instantiates the prefab and attaches this controller. Awake puts a blurred backdrop behind the
 * popup. Start hands the prefab to the handler and routes the close button, the handler's action
 * event and the global back callback into one dismiss path. Update drives the character shader and
 * the handler's timer every frame. close undoes these hooks and destroys the popup before the
 * caller's closed callback runs.
 */
using Platform;
using UnityEngine;
using UI;
using System;
using world.ui.mechbay;
using utils;


namespace world.ui
{
    public class PromoIntroController : MonoBehaviour
    {
        /// <summary>
        /// Fixed step per frame rather than real elapsed time: after 60 frames the shader time is
        /// 1.0 whatever the frame rate is.
        /// </summary>
        private const float INCREMENT = 1.0f / 60.0f;

        private Promotion m_promotion;

        private GameObject m_blurredBackground;

        private Action m_onPopupClosed;
        private PromoIntroHandler m_promoIntroHandler;

        private UITexture m_characterTexture;
        private float m_incrementTime;

        /// <summary>
        /// Back callback that was active before the popup opened; close restores it so later back
        /// presses reach it again.
        /// </summary>
        private Engine.ProcessManager.Callback m_onBackFurther;

        public static void Create( Promotion promotion, Action onPopupClosed )
        {
            // The handler is created first because the prefab path comes from it.
            PromoIntroHandler promoIntroHandler = PromoIntroController.createPromoIntroHandler(promotion);
            
            GameObject go = NGUIUtils.Create(promoIntroHandler.getPrefab(promotion), 1);
            PromoIntroController promoController = go.AddComponent<PromoIntroController>();
            go.SetActive(true);

            // These fields are assigned after AddComponent, when Unity has already run Awake.
            // Start runs later, so everything that reads them must live in Start, not in Awake.
            promoController.m_onPopupClosed = onPopupClosed;
            promoController.m_promoIntroHandler = promoIntroHandler;
            promoController.m_promotion = promotion;
        }

        public static PromoIntroHandler createPromoIntroHandler(Promotion promotion)
        {
            if (promotion.actionType == Promotion.EPromoActionType.CrossPromotion)
            {
                return new world.ui.CrossPromotionPromoIntroHandler();
            }

            if (promotion.actionType == Promotion.EPromoActionType.Url)
            {                               
                // The layout value is compared only when it is non-empty. For example, "weapons"
                // gives WeaponPromoHandler, while a missing or unrecognised value falls through to
                // the in-game item handler.
                bool containsPopupLayoutKey = !string.IsNullOrEmpty(promotion.getCustomParam("popuplayout"));
                if(containsPopupLayoutKey && promotion.getCustomParam("popuplayout") == "rigskins")
                {
                    return new world.ui.RigSkinsPromoIntroHandler();
                }
                else if(containsPopupLayoutKey && promotion.getCustomParam("popuplayout") == "delivery_port")
                {
                    return new world.ui.DeliveryPortPromoIntroHandler();
                }
                else if(containsPopupLayoutKey && promotion.getCustomParam("popuplayout") == "weapons")
                {
                    return new WeaponPromoHandler();
                }
                else
                {
                    return new world.ui.InGameItemPromoIntroHandler();
                }
            }    

            if (promotion.actionType == Promotion.EPromoActionType.PremiumProduct)
            {
                return new PremiumProductPromoIntroHandler();
            }

            // Any other action type gets the plain base handler with its default prefab.
            return new PromoIntroHandler();
        }

        protected void Awake()
        {
            // Blurs what the main and UI cameras render behind the popup; close disposes it.
            m_blurredBackground = BlurredBackBufferDeferred.Create(null, new Camera[] { Camera.main, NGUIUtils.UiCam });

            UnityUtils.SetLayer(this.gameObject, NGUIUtils.LAYER_FOREGROUND);

            // The character texture is optional; without it Update skips the shader parameter.
            Transform t = this.gameObject.getTransform("Sprite Character");
            if(t != null)
            {
                m_characterTexture = t.GetComponent<UITexture>();
            }

            GameObject navigationOverlay = GameObject.Find("NavigationOverlay");
            if(navigationOverlay != null)
            {
                m_blurredBackground.GetComponent<BlurredBackBufferDeferred>().AddToDisabledList(navigationOverlay);
            }
        }

        protected void Start()
        {
            NGUIUtils.setClick(this.gameObject, "Button Close", dismissPromoPopup);

            // Both the handler's action and the close button end in dismissPromoPopup.
            m_promoIntroHandler.OnAction += new PromoIntroHandler.OnPopupAction(dismissPromoPopup);
            // initPrefab runs here, before the first Update, so the handler's timer fields are set
            // before handler.Update reads them.
            m_promoIntroHandler.initPrefab(m_promotion, this.gameObject.transform); 
            m_promotion.popupWasShown();

            m_blurredBackground.GetComponent<BlurredBackBufferDeferred>().AddToDisabledList(NGUIUtils.GetDefensiveRewards());

            m_onBackFurther = Engine.ProcessManager.onBack;
            // Chains the back callback: the previous one is saved and restored in close, so nested
            // popups unwind in order.
            Engine.ProcessManager.onBack = new Engine.ProcessManager.Callback(onBackButton);
        }
    
        protected void Update()
        {
            m_incrementTime += INCREMENT;

            if (m_characterTexture != null && m_characterTexture.drawCall != null)
            {
                    // Set only when the texture has a draw call.
                    m_characterTexture.drawCall.dynamicMaterial.SetFloat("Time", m_incrementTime);
            }
            m_promoIntroHandler.Update();
        }

        private void onBackButton(object data)
        {
            dismissPromoPopup();
        }

        private void dismissPromoPopup()
        {
            // close runs before the callback, so the backdrop, handler and back hook are already
            // released when the caller reacts.
            close();

            if(m_onPopupClosed != null)
            {
                m_onPopupClosed();
            }
        }

        protected void close()
        {
            if(m_blurredBackground != null)
            {
                BlurredBackBufferDeferred.Dispose(m_blurredBackground);
                m_blurredBackground = null;
            }

            if (m_promoIntroHandler != null)
            {
                m_promoIntroHandler.Destroy();
                // Clearing OnAction detaches dismissPromoPopup from the handler.
                m_promoIntroHandler.OnAction = null;
            }

            Engine.ProcessManager.onBack = m_onBackFurther;
            m_onBackFurther = null;

            // Unity destroys the popup at the end of the frame, which also destroys any models the
            // handler parented to it.
            Destroy(gameObject);
        }
    }
}
