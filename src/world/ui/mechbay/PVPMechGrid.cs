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

		public PVPMechGrid(GameObject parent) : base(parent)
		{
		}

		protected override void build()
		{
			MechBayController controller = MechBayController.Instance;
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

		protected virtual Mech getMech(string id)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player.MechData.getMech(id);
		}
	}
}
