using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Makes the sector's rewards available on the server (rpc.Meta.rewards_available) and moves on
	/// once it answers.
	/// </summary>
	public class SectorPendingRewards : SectorState
	{
		public SectorPendingRewards(int sectorId, string toRewards)
			: base(sectorId, toRewards, null)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.rewards_available(m_sectorId, next(Success), now(), true));
		}
	}
}
