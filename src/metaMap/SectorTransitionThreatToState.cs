using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// After the defence of a threatened sector: reports the win (rpc.Meta.win) or the loss and
	/// moves on.
	/// </summary>
	public class SectorTransitionThreatToState : SectorState
	{
		private bool m_win;

		public SectorTransitionThreatToState(int sectorId, string target, bool win)
			: base(sectorId, target, null)
		{
			m_win = win;
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override Color getOutlineColor()
		{
			return m_win ? OWNED_OUTLINE : ENEMY_OUTLINE;
		}

		protected override void request()
		{
			long time = now();
			string state = next(Success);
			send(m_win ? rpc.Meta.win(m_sectorId, state, time, 0) : rpc.Meta.loss(m_sectorId, state, time, 0));
		}
	}
}
