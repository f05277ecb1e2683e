using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Reports the end of the smuggler's search (rpc.Meta.black_market_search_complete); his
	/// return, as long as the search took, follows.
	/// </summary>
	public class SectorPendingBlackMarketSearchComplete : SectorState
	{
		public SectorPendingBlackMarketSearchComplete(int sectorId, string toReturn)
			: base(sectorId, toReturn, null)
		{
		}

		protected override string ModelUrl { get { return SectorBlackMarket.MODEL; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			long time = now();
			send(rpc.Meta.black_market_search_complete(m_sectorId, next(Success, time, readLong(Fields, 1, 0), -1), time));
		}
	}
}
