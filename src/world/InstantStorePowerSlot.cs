/*
 * A store card for a support power that is bought outright with influence. An unlocked card passes
 * itself to the controller's storeSlotSelected when clicked. Its cost label shows the template's
 * single nonzero buy-and-bribe cost. Its child widgets are shown or hidden together, and the
 * upgrade button stays hidden.
 */
using UnityEngine;

using settings;
using utils;
using world.ui;

namespace world
{
	public class InstantStorePowerSlot : StorePowerSlot
	{
		public InstantStorePowerSlot(PowerTemplate template, SupportPowersController controller, int layer = -1) 
			: base(template, controller, layer)
		{

		}

		protected override void onClicked()
		{
			if (isLocked())
				return;

			m_controller.storeSlotSelected(this);

		}

		protected override int updateCost()
		{
			int[] costs = m_template.getBuyAndBribeCostAsInfluence();
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// Anything other than Success from canBuy, such as a shortage of resources, turns the
			// label INVALID_COLOR.
			bool canBuy = player.canBuy(costs) == Player.EBuyResult.Success;
			int idx = CostUtils.nonZeroIndex(costs);
			int cost = CostUtils.nonZeroCost(costs);
			m_costLabel.text = TextUtils.getResourceString(idx, cost);
			m_costLabel.color = canBuy ? Color.white : TextUtils.INVALID_COLOR;
			// Returns the resource index of the nonzero cost entry, not the amount shown in the
			// label.
			return idx;
		}

		protected override void setActive(Transform item, bool val)
		{
			Transform transform = UnityUtils.getTransform(item.gameObject, "Info Button");
			transform.gameObject.SetActive(val);
			transform = UnityUtils.getTransform(item.gameObject, "Upgrade Button");
			// Hidden whether val is true or false, because these cards are never upgraded.
			transform.gameObject.SetActive(false);
			transform = UnityUtils.getTransform(item.gameObject, "Buttons");
			transform.gameObject.SetActive(val);
			transform = UnityUtils.getTransform(item.gameObject, "Timer");
			transform.gameObject.SetActive(val);
			transform = UnityUtils.getTransform(item.gameObject, "Sprite Icon");
			transform.gameObject.SetActive(val);
			// The subheader is only switched off. Activating the card leaves its current state
			// unchanged.
			if (!val)
			{
				transform = UnityUtils.getTransform(item.gameObject, "Label Subheader");
				transform.gameObject.SetActive(val);
			}
		}
	}
}
