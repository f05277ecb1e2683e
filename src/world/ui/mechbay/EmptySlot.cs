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
		}

		public override void dispose(GridSlot newSlot)
		{
			UnityUtils.setActive(UnityUtils.getTransform(Slot, "Empty"), false);
			base.dispose(newSlot);
		}

		/// <summary>
		/// In the deploy screen an empty position opens the rig selection for it, unless the
		/// position is not unlocked yet; in the hangar the card is centred.
		/// </summary>
		protected override void onSlotClicked()
		{
			if (combat.CombatState.instance != null)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				if (m_slotIndex >= player.MechData.getMechSlots())
				{
					showLockedPopup();
				}
				else if (UI.UIDispatcher.Instance.OnMechSlotClicked != null)
				{
					UI.UIDispatcher.Instance.OnMechSlotClicked(m_slotIndex);
				}
				return;
			}

			if (UI.UIDispatcher.Instance.OnEmptySlotClicked != null)
			{
				UI.UIDispatcher.Instance.OnEmptySlotClicked(m_slotIndex);
			}
			base.onSlotClicked();
		}
	}
}
