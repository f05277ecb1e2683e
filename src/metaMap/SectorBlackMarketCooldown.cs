using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market rests for the time its fields give before it opens again.
	/// </summary>
	public class SectorBlackMarketCooldown : SectorTimed
	{
		public SectorBlackMarketCooldown(int sectorId, string pendingComplete)
			: base(sectorId, pendingComplete, null)
		{
		}

		protected override string ModelUrl { get { return SectorBlackMarket.MODEL; } }

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		protected override long defaultDuration()
		{
			return sector().Cooldown;
		}

		protected override void onModelLoaded(GameObject model)
		{
			base.onModelLoaded(model);
			setCooldownMaterial(model);
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			next(Success);
			return true;
		}
	}
}
