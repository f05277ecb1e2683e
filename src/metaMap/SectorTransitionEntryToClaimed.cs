using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// After a won entry battle (also a won challenge or threat): reports the win (rpc.Meta.win,
	/// the sector claimed at once) and moves on to the claimed sector.
	/// </summary>
	public class SectorTransitionEntryToClaimed : SectorState
	{
		private bool m_win;

		public SectorTransitionEntryToClaimed(int sectorId, string claimed, bool win)
			: base(sectorId, claimed, null)
		{
			m_win = win;
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		protected override void request()
		{
			long time = now();
			string state = next(Success);
			send(m_win ? rpc.Meta.win(m_sectorId, state, time, 0) : rpc.Meta.loss(m_sectorId, state, time, 0));
		}
	}
}
