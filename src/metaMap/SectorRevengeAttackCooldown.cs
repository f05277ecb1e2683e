using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The cooldown after a lost revenge battle, for the time its fields give; then the attacker
	/// (the field after the duration) holds the sector as an enemy (rpc.Meta.cooldown). The server
	/// may end the revenge first, keeping the sector (failure).
	/// </summary>
	public class SectorRevengeAttackCooldown : SectorTimed
	{
		private int m_enemyId;

		public SectorRevengeAttackCooldown(int sectorId, string enemy, string toClaimed)
			: base(sectorId, enemy, toClaimed)
		{
		}

		protected override string ModelUrl { get { return "Meta2/Prefabs/SectorRevengeAttack3D"; } }

		protected override Color getOutlineColor()
		{
			return LOCKED_OUTLINE;
		}

		public override void deserialize(string[] data)
		{
			base.deserialize(data);
			m_enemyId = readInt(data, 2, -1);
		}

		protected override long defaultDuration()
		{
			return sector().Cooldown;
		}

		protected override void onModelLoaded(GameObject model)
		{
			base.onModelLoaded(model);
			setCooldownMaterial(model);
		}

		public override State.EResult update(float time)
		{
			if (pollStored(time) == Failure)
			{
				handOver(StoredFields);
				return State.EResult.EFailure;
			}
			return base.update(time);
		}

		protected override bool complete(long currentTime, bool bribe)
		{
			send(rpc.Meta.cooldown(m_sectorId, next(Success, currentTime, 0, m_enemyId), currentTime, bribe, null));
			return false;
		}
	}
}
