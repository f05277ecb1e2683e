using settings;

namespace zonewar
{
	/// <summary>
	/// The war is over: its results stay shown a while, then the next war's schedule begins.
	/// </summary>
	public class Inactive : MetaState
	{
		protected override string Key { get { return "inactive"; } }
		protected override string Next { get { return "schedule"; } }
		protected override int Duration { get { return ZoneWarSettings.InactiveTime; } }

		public override int getRound(int round)
		{
			return round;
		}
	}
}
