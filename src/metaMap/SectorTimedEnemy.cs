using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The enemy found by a scan. It stays for BalanceSettings.ENEMY_TIMEOUT seconds (when set);
	/// then a scan for a new enemy starts by itself.
	/// </summary>
	public class SectorTimedEnemy : SectorEnemy
	{
		public SectorTimedEnemy(int sectorId, string win, string loss, string findNew, string reenter)
			: base(sectorId, win, loss, findNew, reenter)
		{
		}

		private long m_timedOut = -1;

		public override State.EResult update(float time)
		{
			// One search per enemy that timed out.
			if (BalanceSettings.ENEMY_TIMEOUT > 0 && now() - m_enemyTime > BalanceSettings.ENEMY_TIMEOUT && m_timedOut != m_enemyTime)
			{
				m_timedOut = m_enemyTime;
				findNew();
			}
			return base.update(time);
		}
	}
}
