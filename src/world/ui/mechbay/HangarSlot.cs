using settings;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// The last card of the grid while a hangar is left to buy: it shows the next hangar's price.
	/// Centring it takes the bay to HangarBay, where the purchase is made.
	/// </summary>
	public class HangarSlot : GridSlot
	{
		public override void init(int index)
		{
			base.init(index);
			UnityUtils.setActive(UnityUtils.getTransform(Slot, "Rig"), false);
			UnityUtils.setActive(UnityUtils.getTransform(Slot, "Locked"), true);
			NGUIUtils.setLabel(Slot, "Label Name", Localizer.lookup("ui", "hangar_buySlot"));

			ObjectTemplate hangar = Settings.getCurrentHangar();
			Transform buy = UnityUtils.getTransform(Slot, "Button Buy");
			if (hangar != null && buy != null)
			{
				UnityUtils.updateCostButton(buy.gameObject, hangar);
			}
		}

		public override void dispose(GridSlot newSlot)
		{
			UnityUtils.setActive(UnityUtils.getTransform(Slot, "Locked"), false);
			base.dispose(newSlot);
		}
	}
}
