namespace world.ui.mechbay
{
	/// <summary>
	/// A mech under repair. The repair button finishes the repair for a price; the slot turns back
	/// into a plain or damaged one when the repair ends.
	/// </summary>
	public class RepairingSlot : DamagedSlot
	{
		protected override string StateName
		{
			get { return "Repairing"; }
		}

		/// <summary>
		/// A running repair is finished now for influence.
		/// </summary>
		protected override void repair()
		{
			RepairUtils.bribeRepairs(new System.Collections.Generic.List<Mech> { Mech }, "notices:pvploadout_bribeRepairsHeader", "notices:pvploadout_mechRepairing", onGetBribeCost, null);
		}

		private int[] onGetBribeCost()
		{
			return utils.CostUtils.createCosts(utils.CostUtils.getRepairCost(Mech, utils.Bits.createBits((int)settings.ApplicationSettings.EBribeGroupMemberships.Partial)));
		}

		protected override bool Healed
		{
			get
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				return player.isBeingRepaired(Mech.Id) == false;
			}
		}
	}
}
