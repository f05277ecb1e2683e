using settings;
using world;

namespace zonewar
{
	/// <summary>
	/// Before a round: the members place themselves on their alliance's hexes (a press on one of
	/// them places the player there), then the round is fought.
	/// </summary>
	public class Placement : MetaState
	{
		protected override string Key { get { return "placement"; } }
		protected override string Next { get { return "active"; } }
		protected override int Duration { get { return ZoneWarSettings.PlacementTime; } }

		public override void hexClicked(int x, int y)
		{
			ZoneWarState state = ZoneWarManager.Instance.State;
			string alliance = Player.getPlayer(UserSerialization.ELocation.Home).Alliance;
			string owner = state.hexOwner(x, y);
			if (owner != null && owner == alliance)
			{
				state.addMember(x, y, alliance, state.LocalMember);
				ZoneWarDispatcher.stateUpdated();
			}
		}
	}
}
