using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Plays the rewards becoming available (the flag set) or locked again, then moves on.
	/// </summary>
	public class SectorTransitionRewardsToAvailable : SectorState
	{
		private bool m_available;

		public SectorTransitionRewardsToAvailable(int sectorId, string target, bool available)
			: base(sectorId, target, null)
		{
			m_available = available;
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override Color getOutlineColor()
		{
			return m_available ? OWNED_OUTLINE : LOCKED_OUTLINE;
		}

		protected override void request()
		{
			moveOn(Success);
		}
	}
}
