using System.Collections.Generic;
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

		public override State.EResult update(float time)
		{
			if (BalanceSettings.ENEMY_TIMEOUT > 0 && now() - m_enemyTime > BalanceSettings.ENEMY_TIMEOUT)
			{
				findNew();
			}
			return base.update(time);
		}
	}
}
