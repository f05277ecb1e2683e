using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The battle that opens a zone: a win claims the sector at once, a loss leaves the entry as it
	/// was.
	/// </summary>
	public class SectorEntry : SectorEnemy
	{
		private const string MODEL = "Meta2/Prefabs/SectorEntry3D";

		public SectorEntry(int sectorId, string toClaimed, string toEntry)
			: base(sectorId, toClaimed, toEntry, null, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }
	}
}
