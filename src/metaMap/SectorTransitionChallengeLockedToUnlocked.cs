using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Unlocks the challenge on the server (rpc.Meta.unlock_challenge); the wait before it opens (a
	/// claiming) follows.
	/// </summary>
	public class SectorTransitionChallengeLockedToUnlocked : SectorState
	{
		public SectorTransitionChallengeLockedToUnlocked(int sectorId, string timeout)
			: base(sectorId, timeout, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			long time = now();
			send(rpc.Meta.unlock_challenge(m_sectorId, next(Success, time, sector().ClaimTime, -1), time));
		}
	}
}
