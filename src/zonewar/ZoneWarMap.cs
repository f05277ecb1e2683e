using System.Collections.Generic;
using UnityEngine;
using settings;
using world;

namespace zonewar
{
	/// <summary>
	/// The zone war map: MapSize by MapSize hexes in rows, every odd row shifted half a hex to the
	/// right. The server keeps each alliance's hexes as that alliance sees the map (its own side at
	/// the bottom); the other alliance's are turned half round into the player's view.
	/// </summary>
	public static class ZoneWarMap
	{
		private static readonly int[,] EVEN_ROW = { { -1, 0 }, { 1, 0 }, { -1, -1 }, { 0, -1 }, { -1, 1 }, { 0, 1 } };
		private static readonly int[,] ODD_ROW = { { -1, 0 }, { 1, 0 }, { 0, -1 }, { 1, -1 }, { 0, 1 }, { 1, 1 } };

		/// <summary>
		/// The hexes beside (x, y) that lie on the map.
		/// </summary>
		public static List<Vector2> getNeighbours(int x, int y)
		{
			int[,] offsets = (y % 2 == 0) ? EVEN_ROW : ODD_ROW;
			int size = ZoneWarSettings.MapSize;
			List<Vector2> result = new List<Vector2>(6);
			for (int i = 0; i < 6; ++i)
			{
				int nx = x + offsets[i, 0];
				int ny = y + offsets[i, 1];
				if (nx >= 0 && ny >= 0 && nx < size && ny < size)
					result.Add(new Vector2(nx, ny));
			}
			return result;
		}

		/// <summary>
		/// The position pos, given as alliance sees the map, as the player sees it.
		/// </summary>
		public static Vector2 getPosition(Vector2 pos, string alliance)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (alliance == null || player == null || alliance == player.Alliance)
				return pos;
			int last = ZoneWarSettings.MapSize - 1;
			return new Vector2(last - pos.x, last - pos.y);
		}
	}
}
