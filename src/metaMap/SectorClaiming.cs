using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The sector is being claimed (or a challenge opens), for the time its fields give; then the
	/// pending claim follows.
	/// </summary>
	public class SectorClaiming : SectorTimed
	{
		private const string MODEL = "Meta2/Prefabs/SectorClaiming3D";

		public SectorClaiming(int sectorId, string pendingClaim, string failure)
			: base(sectorId, pendingClaim, failure)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		protected override long defaultDuration()
		{
			return sector().ClaimTime;
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			next(Success);
			return true;
		}
	}
}
