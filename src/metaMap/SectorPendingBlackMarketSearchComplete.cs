using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Reports the end of the smuggler's search (rpc.Meta.black_market_search_complete), which
	/// names the sector the market visits and the goods it sells there; his return, as long as the
	/// search took, follows.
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
			send(rpc.Meta.black_market_search_complete(m_sectorId, next(Success, time, readLong(Fields, 1, 0), -1), time), delegate(object reply)
			{
				// The sector the market visits, with the goods it sells there.
				Dictionary<string, object> visit = reply as Dictionary<string, object>;
				if (visit != null && visit.ContainsKey("t"))
				{
					int target = Convert.ToInt32(visit["t"]);
					metaData().setBlackMarketItems(target, visit["i"]);
					store(target, visit["s"].ToString());
				}
				return true;
			});
		}
	}
}
