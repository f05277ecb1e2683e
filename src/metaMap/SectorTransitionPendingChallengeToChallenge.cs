using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// Plays the challenge's opening, then moves on to the unlocked challenge.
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
			moveOn(Success, now(), 0, -1);
		}
	}
}
