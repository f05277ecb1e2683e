using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The enemy has left the sector: tells the server (rpc.Meta.enemy_to_unscanned) and moves on
	/// once it answers.
	/// </summary>
	public class SectorPendingEnemyToUnscanned : SectorState
	{
		public SectorPendingEnemyToUnscanned(int sectorId, string toUnscanned)
			: base(sectorId, toUnscanned, null)
		{
		}

		protected override string ModelUrl { get { return SectorEnemy.ENEMY_MODEL; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.enemy_to_unscanned(m_sectorId, next(Success), now()));
		}
	}
}
