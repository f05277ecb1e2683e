using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market is paid for: unlocks it on the server (rpc.Meta.unlock_black_market) and
	/// moves on once it answers.
	/// </summary>
	public class SectorPendingBlackMarket : SectorState
	{
		public SectorPendingBlackMarket(int sectorId, string toUnlocked)
			: base(sectorId, toUnlocked, null)
		{
		}

		protected override string ModelUrl { get { return SectorBlackMarket.MODEL; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.unlock_black_market(m_sectorId, next(Success), now()));
		}
	}
}
