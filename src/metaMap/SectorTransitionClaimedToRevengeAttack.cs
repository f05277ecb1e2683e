using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An enemy (the field after the duration) strikes back at the player's sector: tells the
	/// server (rpc.Meta.revenge_attack) and moves on to the revenge attack, or stays claimed when
	/// the server refuses.
	/// </summary>
	public class SectorTransitionClaimedToRevengeAttack : SectorState
	{
		public SectorTransitionClaimedToRevengeAttack(int sectorId, string revengeAttack, string claimed)
			: base(sectorId, revengeAttack, claimed)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			long time = now();
			int enemyId = readInt(Fields, 2, -1);
			send(rpc.Meta.revenge_attack(m_sectorId, enemyId, next(Success, time, 0, enemyId), time));
		}
	}
}
