using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The operation is being upgraded to its next level, for MetaMap.getOperationUpgradeDuration
	/// seconds; then the pending upgrade reports it.
	/// </summary>
	public class SectorOperationUpgrade : SectorTimed
	{
		public SectorOperationUpgrade(int sectorId, string pendingUpgrade)
			: base(sectorId, pendingUpgrade, null)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		protected override long defaultDuration()
		{
			return (long)MetaMap.getOperationUpgradeDuration(m_sectorId);
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			next(Success);
			return true;
		}
	}
}
