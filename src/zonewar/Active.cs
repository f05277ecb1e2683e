using settings;

namespace zonewar
{
	/// <summary>
	/// A round being fought: members placed on the map attack while they have turns left; then the
	/// round ends.
	/// </summary>
	public class Active : MetaState
	{
		protected override string Key { get { return "active"; } }
		protected override string Next { get { return "endround"; } }
		protected override int Duration { get { return ZoneWarSettings.RoundTime; } }

		public override bool isMemberActive(int id, ZoneWarState state)
		{
			return base.isMemberActive(id, state) && state.getTurns(id) > 0;
		}
	}
}
