using settings;
using utils;
using Engine;
using UnityEngine;

namespace world.ui.mechbay
{
	/// <summary>
	/// Widescreen market. Neither override calls the base, so no per-item subheader or body text is
	/// shown.
	/// </summary>
	public class WidescreenMarketBay : MarketBay
	{
		public WidescreenMarketBay(MechBayController controller) : base(controller)
		{
		}

		protected override void createWeapon(GameObject panel, Slot slot, MarketItem item, ComponentTemplate componentTemplate)
		{
			//Widescreen doesnt dynamically set this text, so empty it out
			NGUIUtils.setLabel(panel, "Label Subheader", string.Empty);
		}

		protected override string Body(MarketItem item)
		{
			//Return an empty string
			return string.Empty;
		}
	}

}
