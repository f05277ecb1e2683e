/*
 * A promo intro handler whose constructor and prefab setup only defer to PromoIntroHandler.
 */
using Engine;
using Platform;
using UI;
using UnityEngine;
using utils;
using settings;

namespace world.ui
{
	public class CrossPromotionPromoIntroHandler : PromoIntroHandler
	{
		#region Methods
		public CrossPromotionPromoIntroHandler() {}

		public override void initPrefab(Platform.Promotion promotion, Transform promoTransform)
		{
			base.initPrefab(promotion, promoTransform);
		}
		#endregion
	}
}
