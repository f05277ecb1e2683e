using Engine;
using UnityEngine;

namespace world
{
	/// <summary>
	/// The base at rest with no idle actions (as while the walls are painted): it only waits for a
	/// press on the ground, which becomes a GroundStart (a pan, or back to the layer at rest).
	/// </summary>
	public class WaitForGroundStart : Layer
	{
		public override void init()
		{
			base.init();
			WorldInput.instance.OnStart += onWorldInputStart;
		}

		public override void deinit()
		{
			base.deinit();
			WorldInput.instance.OnStart -= onWorldInputStart;
		}

		private void onWorldInputStart(Vector3 pos)
		{
			LayerManager.Current.removeLayer(this);
			LayerManager.Current.addLayer(new GroundStart(pos));
		}
	}
}
