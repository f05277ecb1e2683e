using UnityEngine;

namespace world.ui.mechbay
{
	/// <summary>
	/// The deploy screen's line-up: one card per position of the bay's Order, the battle positions
	/// first (0 to 2), then the reinforcements. Positions without a mech are empty cards that open
	/// the rig selection when clicked.
	/// </summary>
	public class PVPMechGrid : MechGrid
	{
		/// <summary>
		/// Order holds six positions; a bay with more slots leaves the rest empty.
		/// </summary>
		private const int ORDER_SIZE = 6;

		// The Order the cards were made from.
		private Order m_order;

		public PVPMechGrid(GameObject parent) : base(parent)
		{
		}

		protected override void build()
		{
			MechBayController controller = MechBayController.Instance;
			m_order = controller.Order;
			int total = controller.totalSlots();
			for (int i = 0; i < total; i++)
			{
				string id = i < ORDER_SIZE ? controller.Order.getAt(i) : null;
				Mech mech = id == null ? null : getMech(id);
				if (mech == null)
				{
					addSlot(new EmptySlot(), null);
				}
				else
				{
					addSlot(createSlot(mech), mech);
				}
			}
		}

		/// <summary>
		/// A bay that forces its line-up (the first loadouts of the tutorials) makes a new Order
		/// after the cards were made: they are made again from it before a mech is looked for.
		/// </summary>
		public override int slotIndex(string id)
		{
			if (m_order != MechBayController.Instance.Order)
			{
				addMissingMechs();
			}
			return base.slotIndex(id);
		}

		/// <summary>
		/// The loadout centres on the first card to show its rig (LoadoutBay's centerOnRig); with that
		/// card emptied in the line-up, the first rig of the fight stands in for it.
		/// </summary>
		public override void centerOn(int index, bool immediate, float time)
		{
			if (index == 0 && getAt(0) == null)
			{
				index = slotIndex(combat.CombatState.Mechs[0].Id);
			}
			base.centerOn(index, immediate, time);
		}

		protected virtual Mech getMech(string id)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player.MechData.getMech(id);
		}
	}
}
