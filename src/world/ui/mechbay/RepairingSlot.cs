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
