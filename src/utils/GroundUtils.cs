using UnityEngine;

using settings;
using world;

namespace utils
{
	/// <summary>
	/// The ground under the screen: the world is built on the plane y = 0, one grid cell per
	/// world unit. Screen points are cast from the main camera.
	/// </summary>
	public class GroundUtils
	{
		private static Plane s_groundPlane = new Plane(Vector3.up, Vector3.zero);

		/// <summary>
		/// The point of the ground under a screen point, or Vector3.zero when the camera's ray
		/// does not meet the ground.
		/// </summary>
		public static Vector3 getGroundPosition(Vector3 screenPos)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return Vector3.zero;
			}

			Ray ray = camera.ScreenPointToRay(screenPos);
			float distance = 0f;
			if (s_groundPlane.Raycast(ray, out distance))
			{
				return ray.GetPoint(distance);
			}
			return Vector3.zero;
		}

		/// <summary>
		/// The object whose collider is under a screen point, or null.
		/// </summary>
		public static GameObject getObject(Vector3 screenPos)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return null;
			}

			Ray ray = camera.ScreenPointToRay(screenPos);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, float.PositiveInfinity, ~0))
			{
				return hit.collider.gameObject;
			}
			return null;
		}

		/// <summary>
		/// The cell nearest to position where the template can be built with that rotation and
		/// footprint size, searched in a square spiral outward (+x, +z, -x, -z with runs 1, 1, 2,
		/// 2, 3, 3 ...). Vector3.zero when the whole grid holds no such cell.
		/// </summary>
		public static Vector3 getClearAreaForBuild(Vector3 position, ObjectTemplate template, Quaternion rotation, int size)
		{
			WorldGrid grid = WorldGrid.instance;
			if (grid == null)
			{
				return Vector3.zero;
			}

			int x = Mathf.RoundToInt(position.x);
			int z = Mathf.RoundToInt(position.z);
			if (grid.validForBuild(WorldGrid.CLEAR, template, x, z, rotation, size))
			{
				return new Vector3(x, 0f, z);
			}

			int[] dx = { 1, 0, -1, 0 };
			int[] dz = { 0, 1, 0, -1 };
			int ring = 1;
			int extent = 0;
			int direction = 0;
			int turns = 0;
			while (ring < WorldGrid.SIZE * 2)
			{
				x += dx[direction];
				z += dz[direction];
				if (grid.validGrid(x, z, true) && grid.validForBuild(WorldGrid.CLEAR, template, x, z, rotation, size))
				{
					return new Vector3(x, 0f, z);
				}

				if (++extent >= ring)
				{
					extent = 0;
					direction = (direction + 1) % 4;
					if (++turns >= 2)
					{
						turns = 0;
						++ring;
					}
				}
			}
			return Vector3.zero;
		}
	}
}
