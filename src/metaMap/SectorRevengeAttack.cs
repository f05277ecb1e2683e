using UnityEngine;
using Engine;
using entryPoint;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// An enemy strikes back at the player's sector: a battle whose win keeps the sector and whose
	/// loss leads to the revenge cooldown.
	/// </summary>
	public class SectorRevengeAttack : SectorEnemy
	{
		private const string MODEL = "Meta2/Prefabs/SectorRevengeAttack3D";

		public SectorRevengeAttack(int sectorId, string toClaimed, string toCooldown)
			: base(sectorId, toClaimed, toCooldown, null, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }
	}
}
