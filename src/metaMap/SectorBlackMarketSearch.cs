using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The smuggler is out searching, for the time its fields give; then the search's completion is
	/// reported.
	/// </summary>
	public class SectorBlackMarketSearch : SectorTimed
	{
		private const string MODEL = "Meta2/Prefabs/SectorBlackMarketSearch3D";

		public SectorBlackMarketSearch(int sectorId, string pendingSearchComplete)
			: base(sectorId, pendingSearchComplete, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override bool complete(long currentTime, bool bribe)
		{
			next(Success, Timer.StartTime, getMatureTime(), -1);
			return true;
		}
	}
}
