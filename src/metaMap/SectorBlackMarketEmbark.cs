using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Starts the smuggler's search on the server (rpc.Meta.start_black_market_search), which
	/// answers the search's duration; the search follows, or the open market again when the server
	/// refuses.
	/// </summary>
	public class SectorBlackMarketEmbark : SectorState
	{
		public SectorBlackMarketEmbark(int sectorId, string search, string market)
			: base(sectorId, search, market)
		{
		}

		protected override string ModelUrl { get { return SectorBlackMarket.MODEL; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			long time = now();
			send(rpc.Meta.start_black_market_search(m_sectorId, next(Success), time), delegate(object reply)
			{
				next(Success, time, readReply(reply, "d", 0), -1);
				return true;
			});
		}
	}
}
