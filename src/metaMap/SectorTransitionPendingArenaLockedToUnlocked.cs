using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Plays the arena's unlock, then moves on to the search for an opponent.
	/// </summary>
	public class SectorTransitionPendingArenaLockedToUnlocked : SectorState
	{
		public SectorTransitionPendingArenaLockedToUnlocked(int sectorId, string scan)
			: base(sectorId, scan, null)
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
