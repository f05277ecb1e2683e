using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// After a lost defence: the sector goes to the enemy (the flag set, rpc.Meta.threat_loss), or
	/// the threat goes on (the flag clear).
	/// </summary>
	public class SectorTransitionThreatToEnemy : SectorState
	{
		private bool m_lost;
		private int m_enemyId;

		public SectorTransitionThreatToEnemy(int sectorId, string target, bool lost)
			: base(sectorId, target, null)
		{
			m_lost = lost;
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override Color getOutlineColor()
		{
			return ENEMY_OUTLINE;
		}

		public override State.EResult enter(object data)
		{
			m_enemyId = enemyOf(data);
			return base.enter(data);
		}

		protected override void request()
		{
			long time = now();
			if (m_lost)
			{
				next(Success, time, 0, m_enemyId);
				send(rpc.Meta.threat_loss(m_sectorId));
			}
			else
			{
				moveOn(Success, time, 0, m_enemyId);
			}
		}
	}
}
