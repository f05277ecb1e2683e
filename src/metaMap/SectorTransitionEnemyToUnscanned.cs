using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Fades the departed enemy out, then moves on to the unscanned sector.
	/// </summary>
	public class SectorTransitionEnemyToUnscanned : SectorState
	{
		public SectorTransitionEnemyToUnscanned(int sectorId, string unscanned)
			: base(sectorId, unscanned, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		public override State.EResult enter(object data)
		{
			fadeOut();
			return base.enter(data);
		}

		protected override void request()
		{
			moveOn(Success);
		}
	}
}
