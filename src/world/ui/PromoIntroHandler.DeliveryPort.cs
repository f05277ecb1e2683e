/*
 * Adapts the bundle promotion for a delivery port. It uses the plain promo popup prefab and lets
 * the base build the rows and prices. It then replaces the title, header and footer texts and
 * moves the bonus, purchase button, divider, character and preview quad to fixed positions. Its
 * confirmation popup uses delivery-port texts.
 */
using Engine;
using Platform;
using UI;
using UnityEngine;
using utils;
using settings;

namespace world.ui
{
	internal class DeliveryPortPromoIntroHandler : InGameItemPromoIntroHandler
	{
		#region Methods
		public DeliveryPortPromoIntroHandler() {}

		public override string getPrefab(Platform.Promotion promotion)
		{
			return "UI/Game/PromoPopup";
		}

		public override void initPrefab(Platform.Promotion promotion, Transform promoTransform)
		{
			base.initPrefab(promotion, promoTransform);

			// assign the ui state elements
			NGUIUtils.setLabel(promoTransform.gameObject, "Label Title", Localizer.lookup("ui", "promo_deliveryPortTitle"));
			NGUIUtils.setLabel(promoTransform.gameObject, "Label Header", Localizer.lookup("ui", "promo_deliveryPortHeader"));

			// The base initPrefab runs on this prefab too, and its item table step is skipped
			// whenever the prefab has no "Items" child.
			Transform tmpTransform = UnityUtils.getTransform(promoTransform.gameObject, "Bonus");
			tmpTransform.localPosition = new Vector3(0, -180, 0);

			NGUIUtils.setLabel(tmpTransform.gameObject, "Label Percent", Localizer.lookup("ui", "promo_deliveryPortFooter"));
			tmpTransform = UnityUtils.getTransform(tmpTransform.gameObject, "Label Percent");
			UILabel label = tmpTransform.GetComponent<UILabel>();
			// The gradient is turned off so that the flat colour set next is the one shown.
			label.applyGradient = false;
			label.color = new Color(50.0f / 255.0f, 204.0f / 255.0f, 242.0f / 255.0f);

			tmpTransform = UnityUtils.getTransform(promoTransform.gameObject, "Button Purchase");
			tmpTransform.localPosition = new Vector3(0, -275, 0);
			addInflunceIcon(tmpTransform.gameObject);

			tmpTransform = UnityUtils.getTransform(promoTransform.gameObject, "Lower Divider");
			tmpTransform.localPosition = new Vector3(0, -226, 0);

			tmpTransform = UnityUtils.getTransform(promoTransform.gameObject, "Sprite Character");
			tmpTransform.localPosition = new Vector3(-247, -526, 0);
			tmpTransform.localScale = Vector3.one * 1.7f;

			tmpTransform = UnityUtils.getTransform(promoTransform.gameObject, "Quad");
			tmpTransform.localPosition = new Vector3(160, 10, 0);
		}

		protected override string PurchaseQueryPopupBody(int cost)
		{
			// The body formats the cost passed in, while the base version formats m_cost.
			return Localizer.lookup("notices", "upgrade_promoBuyDeliveryPortQuery", Localizer.sub("value", cost.ToString()));
		}

		protected override string PurchaseQueryPopupHeader
		{
			get {return Localizer.lookup("notices", "upgrade_promoBuyDeliveryPortQueryHeader");}
		}



		#endregion
	}
}
