using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// An owned hangar slot with no mech in it. Centring it takes the bay to EmptyBay, which offers
	/// the market.
	/// </summary>
	public class EmptySlot : GridSlot
	{
		public override void init(int index)
		{
			base.init(index);
			UnityUtils.setActive(UnityUtils.getTransform(Slot, "Rig"), false);
			UnityUtils.setActive(UnityUtils.getTransform(Slot, "Empty"), true);
			NGUIUtils.setLabel(Slot, "Label Name", Localizer.lookup("ui", "hangar_emptySlot"));
			NGUIUtils.setClick(Slot, onClicked, true);
		}

		public override void dispose(GridSlot newSlot)
		{
			UnityUtils.setActive(UnityUtils.getTransform(Slot, "Empty"), false);
			base.dispose(newSlot);
		}

		protected override void onClicked()
		{
			if (UI.UIDispatcher.Instance.OnEmptySlotClicked != null)
			{
				UI.UIDispatcher.Instance.OnEmptySlotClicked(m_slotIndex);
			}
			MechBayController.Instance.MechGrid.centerOn(m_slotIndex, false, MechGrid.CENTER_TIME);
		}
	}
}
