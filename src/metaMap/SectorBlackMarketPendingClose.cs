using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market's visit is over: tells the server (rpc.Meta.black_market_close) and moves
	/// on once it answers.
	/// </summary>
	public class SectorBlackMarketPendingClose : SectorState
	{
		public SectorBlackMarketPendingClose(int sectorId, string toClosed)
			: base(sectorId, toClosed, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.black_market_close(m_sectorId, next(Success), now()));
		}
	}
}
