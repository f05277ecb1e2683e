using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The battle that opens a challenge sector; a win claims it, a loss leaves the entry as it
	/// was.
	/// </summary>
	public class SectorChallengeEntry : SectorChallenge
	{
		public SectorChallengeEntry(int sectorId, string toClaimed, string toEntry)
			: base(sectorId, toClaimed, toEntry)
		{
		}
	}
}
