using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Plays the black market's opening, then moves on to the open market.
	/// </summary>
	public class SectorTransitionBlackMarketPendingToUnlocked : SectorState
	{
		public SectorTransitionBlackMarketPendingToUnlocked(int sectorId, string market)
			: base(sectorId, market, null)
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
