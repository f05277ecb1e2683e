using Engine;
using UnityEngine;

namespace world
{
	/// <summary>
	/// The base at rest with no idle actions, as while the walls are painted: a press on the ground
	/// paints there (WallPaintingContextMenu's style: a wall of the type chosen, from those held, on a
	/// free cell, or the wall of that cell taken back), and the server keeps the walls; a press while
	/// the map is moved (or with no painting) becomes a GroundStart (a pan, or back to the layer at
	/// rest).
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
			if (WallPaintingContextMenu.STYLE != WallPaintingContextMenu.STYLE_MOVE && ContextMenuController.isMenuOpen(typeof(WallPaintingContextMenu)))
			{
				paint(pos);
				return;
			}
			LayerManager.Current.removeLayer(this);
			LayerManager.Current.addLayer(new GroundStart(pos));
		}

		/// <summary>
		/// Places or erases the wall of the cell under the press; false when nothing changed.
		/// </summary>
		private static bool paint(Vector3 pos)
		{
			Ray ray = Camera.main.ScreenPointToRay(pos);
			float distance = 0f;
			if (!new Plane(Vector3.up, Vector3.zero).Raycast(ray, out distance))
			{
				return false;
			}
			// Walls fill one grid cell each.
			Vector3 hit = ray.GetPoint(distance);
			int x = (int)hit.x;
			int z = (int)hit.z;
			if (x < 0 || z < 0 || x >= WorldGrid.SIZE || z >= WorldGrid.SIZE)
			{
				return false;
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			string type = WallPaintingContextMenu.TYPE;
			if (WallPaintingContextMenu.STYLE == WallPaintingContextMenu.STYLE_ERASE)
			{
				string removed = null;
				if (!WallManager.Instance.removePossibleWallFromWorld(x, z, ref removed))
				{
					return false;
				}
				player.addToInventory(removed, 1);
			}
			else
			{
				if (type == null || player.inventoryCount(type) <= 0 || WorldGrid.instance.getAt(x, z) != WorldGrid.CLEAR)
				{
					return false;
				}
				WallManager.Instance.placeWall(x, z, type);
				player.removeFromInventory(type, 1);
			}
			if (UI.UIDispatcher.Instance.OnWallsChanged != null)
			{
				UI.UIDispatcher.Instance.OnWallsChanged();
			}
			UserSerialization.save();
			rpc.World.walls(WallManager.Instance.serializeWalls(), WallManager.Instance.serializeDestroyedWalls());
			return true;
		}
	}
}
