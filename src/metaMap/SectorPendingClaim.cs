using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Claims the sector on the server (rpc.Meta.claim) and moves on once it answers.
	/// </summary>
	public class SectorPendingClaim : SectorState
	{
		public SectorPendingClaim(int sectorId, string toClaimed)
			: base(sectorId, toClaimed, null)
		{
		}

		protected override string ModelUrl { get { return "Meta2/Prefabs/SectorClaiming3D"; } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.claim(m_sectorId, next(Success), now()));
		}
	}
}
