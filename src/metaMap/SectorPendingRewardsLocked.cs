using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Locks the sector's rewards on the server (rpc.Meta.rewards_available, not available) and
	/// moves on once it answers.
	/// </summary>
	public class SectorPendingRewardsLocked : SectorState
	{
		public SectorPendingRewardsLocked(int sectorId, string toLocked)
			: base(sectorId, toLocked, null)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.rewards_available(m_sectorId, next(Success), now(), false));
		}
	}
}
