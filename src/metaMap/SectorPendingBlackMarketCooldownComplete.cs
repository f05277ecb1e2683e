/*
 * Sector state for reporting the end of the black market's cooldown. RequestOnEnter answers true.
 * request sends the sector id, with next(Success) under "state", through
 * rpc.Meta.pending_black_market_cooldown_complete. The market name passed in is given to the base
 * as the following state.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Reports the end of the black market's cooldown
	/// (rpc.Meta.pending_black_market_cooldown_complete); the open market follows.
	/// </summary>
	public class SectorPendingBlackMarketCooldownComplete : SectorState
	{
		public SectorPendingBlackMarketCooldownComplete(int sectorId, string market)
			: base(sectorId, market, null)
		{
		}

		protected override string ModelUrl { get { return SectorBlackMarket.MODEL; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = m_sectorId;
			data["state"] = next(Success);
			send(rpc.Meta.pending_black_market_cooldown_complete(data, null));
		}
	}
}
