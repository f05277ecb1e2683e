using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Reports the end of an operation (rpc.Meta.operation_complete); its rewards wait to be
	/// collected. A refusal locks the rewards.
	/// </summary>
	public class SectorPendingOperation : SectorState
	{
		public SectorPendingOperation(int sectorId, string collect, string pendingLocked)
			: base(sectorId, collect, pendingLocked)
		{
		}

		protected override string ModelUrl { get { return sector().operationModelURL(); } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.operation_complete(m_sectorId, next(Success), now()));
		}
	}
}
