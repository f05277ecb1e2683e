using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A scan of the boss sector; it finds the boss, or leaves the sector unscanned.
	/// </summary>
	public class SectorBossScanning : SectorScanning
	{
		public SectorBossScanning(int sectorId, string boss, string unscanned)
			: base(sectorId, boss, unscanned, false)
		{
		}

		protected override string ModelUrl { get { return SectorBoss.MODEL; } }
	}
}
