using Engine;
using UnityEngine;

namespace world.wall
{
	/// <summary>
	/// The wall chosen to be moved waits for a press: a press on its cell picks it up (it follows
	/// the pointer as a placed structure does until let go), a press elsewhere is a press on the
	/// ground.
	/// </summary>
	public class WaitForWallMove : Layer
	{
		private GameObject m_wall;

		public WaitForWallMove(GameObject wall)
		{
			m_wall = wall;
		}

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

			Ray ray = Camera.main.ScreenPointToRay(pos);
			Plane ground = new Plane(Vector3.up, Vector3.zero);
			float distance = 0f;
			Vector3 wallPos = m_wall.transform.position;
			if (ground.Raycast(ray, out distance))
			{
				Vector3 hit = ray.GetPoint(distance);
				// Walls fill one grid cell, so the press picks the wall up if it falls in its cell.
				if ((int)hit.x == (int)wallPos.x && (int)hit.z == (int)wallPos.z)
				{
					LayerManager.Current.addLayer(new ObjectPlaced(m_wall, wallPos, new Vector2(hit.x - wallPos.x, hit.z - wallPos.z), true));
					return;
				}
			}
			LayerManager.Current.addLayer(new GroundStart(pos));
		}
	}
}
