using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Reveals the found reward sector, then moves on to its locked state.
	/// </summary>
	public class SectorTransitionRewardsToLocked : SectorState
	{
		public SectorTransitionRewardsToLocked(int sectorId, string locked)
			: base(sectorId, locked, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			moveOn(Success);
		}
	}
}
