/*
 * Main bay shown while the current mech is under repair; each update checks the repair and
 * switches to a plain MainBay once it has ended.
 */
using settings;
using utils;

namespace world.ui.mechbay
{
	public class WidescreenRepairingBay : MainBay
	{
		public WidescreenRepairingBay(MechBayController controller) : base(controller)
		{
		}

		public override void update(float time)
		{
			base.update(time);

			Mech mech = m_mechBay.MechGrid.currentMechGridSlot().Mech;
			var playerRef = Player.getPlayer(UserSerialization.ELocation.Home);

			//if not repairing, switch to home screen
			if (playerRef.isBeingRepaired(mech.Id) == false)
			{
				setCurrentBay(new MainBay(m_mechBay));
			}
		}
	}
}
