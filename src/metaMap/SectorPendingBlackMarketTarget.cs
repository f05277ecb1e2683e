using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market has chosen this sector as the place it visits. Its fields are the visit's
	/// start and duration: while the visit lasts the sector shows the market (success), once it is
	/// over the market leaves (failure).
	/// </summary>
	public class SectorPendingBlackMarketTarget : SectorState
	{
		public SectorPendingBlackMarketTarget(int sectorId, string target, string pendingClose)
			: base(sectorId, target, pendingClose)
		{
		}

		protected override bool IsTransition { get { return true; } }

		public override State.EResult update(float time)
		{
			long start = readLong(Fields, 0, now());
			long duration = readLong(Fields, 1, 0);
			if (now() < start + duration)
			{
				next(Success, start, duration, -1);
				return State.EResult.ESuccess;
			}

			next(Failure);
			return State.EResult.EFailure;
		}
	}
}
