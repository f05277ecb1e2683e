using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Plays the boss's unlock, then moves on to the boss's unscanned sector.
	/// </summary>
	public class SectorTransitionBossLockedToBoss : SectorState
	{
		public SectorTransitionBossLockedToBoss(int sectorId, string bossUnscanned)
			: base(sectorId, bossUnscanned, null)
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
