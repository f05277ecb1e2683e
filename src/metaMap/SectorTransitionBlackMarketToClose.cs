using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The black market leaves the sector it visited, which goes back to its own state: unclaimed
	/// (none or NPC, the flag set) or the player's (claimed).
	/// </summary>
	public class SectorTransitionBlackMarketToClose : SectorState
	{
		private bool m_unclaimed;

		public SectorTransitionBlackMarketToClose(int sectorId, string target, bool unclaimed)
			: base(sectorId, target, null)
		{
			m_unclaimed = unclaimed;
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override Color getOutlineColor()
		{
			return m_unclaimed ? LOCKED_OUTLINE : OWNED_OUTLINE;
		}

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
