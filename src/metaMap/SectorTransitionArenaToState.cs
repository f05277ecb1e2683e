using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// After an arena battle: reports the win or the loss with the cooldown that follows
	/// (rpc.Meta.arena_win / arena_loss), then moves on to the cooldown.
	/// </summary>
	public class SectorTransitionArenaToState : SectorState
	{
		private bool m_win;
		private int m_enemyId;

		public SectorTransitionArenaToState(int sectorId, string cooldown, bool win)
			: base(sectorId, cooldown, null)
		{
			m_win = win;
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		public override State.EResult enter(object data)
		{
			m_enemyId = enemyOf(data);
			return base.enter(data);
		}

		protected override void request()
		{
			long time = now();
			long cooldown = sector().Cooldown;
			string state = next(Success, time, cooldown, m_enemyId);
			send(m_win ? rpc.Meta.arena_win(m_sectorId, state, time, cooldown) : rpc.Meta.arena_loss(m_sectorId, state, time, cooldown));
		}
	}
}
