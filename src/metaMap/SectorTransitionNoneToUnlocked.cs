using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Reveals a sector that has just been unlocked: tells the server (rpc.Meta.unlock) and moves
	/// on to its unscanned state.
	/// </summary>
	public class SectorTransitionNoneToUnlocked : SectorState
	{
		public SectorTransitionNoneToUnlocked(int sectorId, string unscanned)
			: base(sectorId, unscanned, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			send(rpc.Meta.unlock(m_sectorId, next(Success), string.Empty, now()));
		}
	}
}
