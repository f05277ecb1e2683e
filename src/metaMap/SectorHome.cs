using UnityEngine;
using Engine;
using settings;
using utils;

namespace metaMap
{
	/// <summary>
	/// The player's home base on the map; its menu takes the player home.
	/// </summary>
	public class SectorHome : SectorState
	{
		private const string MODEL = "Meta2/Prefabs/SectorHome3D";

		public SectorHome(int sectorId)
			: base(sectorId, null, null)
		{
		}

		protected override string ModelUrl { get { return MODEL; } }

		protected override Color getOutlineColor()
		{
			return OWNED_OUTLINE;
		}

		public override void click()
		{
			SectorOptions options = createOptions(text("sectorHome_body"));
			options.ButtonLabels[0] = text("sectorHome_visit");
			options.OnButton1 = goHome;
		}

		/// <summary>
		/// The player leaves the map for the home base.
		/// </summary>
		private static void goHome()
		{
			MetaMapDispatcher.leave();
			world.LoadSceneInstance.LoadScene(world.LoadSceneInstance.ESceneType.World);
		}
	}
}
