namespace world.ui.mechbay
{
	/// <summary>
	/// A destroyed mech that is not being repaired: it cannot fight until repaired.
	/// </summary>
	public class InactiveSlot : DamagedSlot
	{
		protected override string StateName
		{
			get { return "Inactive"; }
		}

		protected override bool Healed
		{
			get
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				return player.MechHealthPercentage(Mech) > 0f || player.isBeingRepaired(Mech.Id);
			}
		}
	}
}
