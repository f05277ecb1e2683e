using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The arena's hub sector: shows the hub and what the arena is.
	/// </summary>
	public class SectorArenaHub : SectorState
	{
		private const string MODEL = "Meta2/Prefabs/SectorArenaHub3D";

		public SectorArenaHub(int sectorId)
			: base(sectorId, null, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		public override void click()
		{
			createOptions(text("sectorArenaHub_body"));
		}
	}
}
