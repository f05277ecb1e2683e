/*
 * Sector state for a zone war sector. It loads a fixed prefab, uses the enemy outline, and on a
 * click opens a menu with only the zone-war body text. It is built with no following states (both
 * null).
 */
using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// A sector fought over in a zone war.
	/// </summary>
	public class SectorZoneWar : SectorState
	{
		private const string MODEL = "Meta2/Prefabs/SectorZoneWar3D";

		public SectorZoneWar(int sectorId)
			: base(sectorId, null, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override Color getOutlineColor()
		{
			return ENEMY_OUTLINE;
		}

		public override void click()
		{
			createOptions(text("sectorZoneWar_body"));
		}
	}
}
