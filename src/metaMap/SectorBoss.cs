using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The zone's boss: a battle whose win leads to claiming the sector and whose loss to the
	/// boss's cooldown.
	/// </summary>
	public class SectorBoss : SectorEnemy
	{
		public const string MODEL = "Meta2/Prefabs/SectorBoss3D";

		public SectorBoss(int sectorId, string toClaiming, string toCooldown)
			: base(sectorId, toClaiming, toCooldown, null, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }
	}
}
