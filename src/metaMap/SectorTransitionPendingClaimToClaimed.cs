using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Plays the claim, then moves on to the claimed sector.
	/// </summary>
	public class SectorTransitionPendingClaimToClaimed : SectorState
	{
		public SectorTransitionPendingClaimToClaimed(int sectorId, string claimed)
			: base(sectorId, claimed, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		protected override void request()
		{
			moveOn(Success);
		}
	}
}
