using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// After a battle against an enemy, a boss, a challenge or a revenge attack: shows the model it
	/// is given (the boss's), reports the result (rpc.Meta.win with the claim time, rpc.Meta.loss
	/// with the cooldown) and moves on to the claiming or the cooldown.
	/// </summary>
	public class SectorTransitionEnemyToState : SectorState
	{
		private bool m_win;
		private string m_model;
		private int m_enemyId;

		public SectorTransitionEnemyToState(int sectorId, string target, bool win, string model)
			: base(sectorId, target, null)
		{
			m_win = win;
			m_model = model;
		}

		protected override string ModelUrl { get { return m_model; } }

		protected override Color getOutlineColor()
		{
			return m_win ? OWNED_OUTLINE : ENEMY_OUTLINE;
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
			if (m_win)
			{
				long claimTime = sector().ClaimTime;
				send(rpc.Meta.win(m_sectorId, next(Success, time, claimTime, m_enemyId), time, claimTime));
			}
			else
			{
				long cooldown = sector().Cooldown;
				send(rpc.Meta.loss(m_sectorId, next(Success, time, cooldown, m_enemyId), time, cooldown));
			}
		}
	}
}
