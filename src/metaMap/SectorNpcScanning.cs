using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A scan of an NPC sector; it finds the sector's NPC enemy, or leaves it unscanned.
	/// </summary>
	public class SectorNpcScanning : SectorScanning
	{
		private const string MODEL = "Meta2/Prefabs/SectorNpcScanning3D";

		public SectorNpcScanning(int sectorId, string found, string notFound)
			: base(sectorId, found, notFound, false)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }
	}
}
