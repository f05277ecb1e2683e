using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Plays the challenge's opening and finds its opponent, then moves on to the unlocked challenge.
	/// </summary>
	public class SectorTransitionPendingChallengeToChallenge : SectorState
	{
		public SectorTransitionPendingChallengeToChallenge(int sectorId, string challenge)
			: base(sectorId, challenge, null)
		{
		}

		protected override bool IsTransition { get { return true; } }

		protected override bool RequestOnEnter { get { return true; } }

		protected override void request()
		{
			// The challenge's opponent, found by the server as a scan finds an enemy; with none to be
			// found yet, the search is sent again after a while.
			long time = now();
			send(rpc.Meta.scan_complete(m_sectorId, next(Success), -1, time, null, true, null), delegate(object reply)
			{
				long enemyId = readReply(reply, "eid", -1);
				if (enemyId < 0)
				{
					handOver(null);
					return false;
				}
				next(Success, time, 0, enemyId);
				updatePlayers();
				return true;
			});
		}
	}
}
