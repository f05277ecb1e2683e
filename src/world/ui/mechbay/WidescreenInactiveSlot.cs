namespace world.ui.mechbay
{
	/// <summary>
	/// A mech without a charged power cell (NoPowerSlot.CreateSlot makes this kind). It has no
	/// repair button and turns back into a plain slot once a cell has recharged.
	/// </summary>
	public class WidescreenInactiveSlot : DamagedSlot
	{
		protected override string StateName
		{
			get { return "Inactive"; }
		}

		public override bool RepairActive
		{
			get { return false; }
		}

		protected override bool Healed
		{
			get
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				return player.MechData.numActivePowerCells(Mech.Id, true) > 0;
			}
		}
	}
}
