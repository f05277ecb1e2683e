using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Completes the operation's upgrade on the server (rpc.Meta.operation_upgrade) and raises the
	/// sector's level in the meta data; the rewards, at the new level, follow.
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
			send(rpc.Meta.operation_upgrade(m_sectorId, next(Success), now(), null), delegate(object reply)
			{
				// The operation runs at its next level from now on.
				int level = metaData().getSectorLevel(m_sectorId) + 1;
				metaData().setSectorLevel(m_sectorId, System.Math.Min(level, MetaMap.getOperationLevelCount(m_sectorId)));
				return true;
			});
		}
	}
}
