using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Completes the operation's upgrade on the server (rpc.Meta.operation_upgrade); the rewards,
	/// at the new level, follow.
	/// </summary>
	public class SectorPendingOperationUpgrade : SectorState
	{
		public SectorPendingOperationUpgrade(int sectorId, string rewards)
			: base(sectorId, rewards, null)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.operation_upgrade(m_sectorId, next(Success), now(), null));
		}
	}
}
