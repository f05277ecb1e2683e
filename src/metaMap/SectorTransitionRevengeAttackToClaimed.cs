using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The revenge attack is over with the sector kept: tells the server
	/// (rpc.Meta.revenge_attack_complete) and moves on to the claimed sector.
	/// </summary>
	public class SectorTransitionRevengeAttackToClaimed : SectorState
	{
		public SectorTransitionRevengeAttackToClaimed(int sectorId, string claimed)
			: base(sectorId, claimed, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		protected override void request()
		{
			send(rpc.Meta.revenge_attack_complete(m_sectorId, next(Success), now()));
		}
	}
}
