using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The smuggler is on his way back, for the time its fields give; his return is reported with
	/// the market's cooldown (rpc.Meta.black_market_return_complete), which follows.
	/// </summary>
	public class SectorBlackMarketReturn : SectorTimed
	{
		private const string MODEL = "Meta2/Prefabs/SectorBlackMarketReturn3D";

		public SectorBlackMarketReturn(int sectorId, string cooldown)
			: base(sectorId, cooldown, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override bool complete(long currentTime, bool bribe)
		{
			long cooldown = sector().Cooldown;
			send(rpc.Meta.black_market_return_complete(m_sectorId, next(Success, currentTime, cooldown, -1), currentTime, cooldown));
			return false;
		}
	}
}
