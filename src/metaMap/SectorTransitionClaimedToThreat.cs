using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An enemy (the field after the duration) threatens the player's sector: tells the server
	/// (rpc.Meta.threat) and moves on to the threat.
	/// </summary>
	public class SectorTransitionClaimedToThreat : SectorState
	{
		public SectorTransitionClaimedToThreat(int sectorId, string threat)
			: base(sectorId, threat, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			long time = now();
			int enemyId = readInt(Fields, 2, -1);
			send(rpc.Meta.threat(m_sectorId, enemyId, next(Success, time, 0, enemyId), time));
		}
	}
}
