using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace world.wall
{
	/// <summary>
	/// Shows a wall type's upgrade: the walls of that type take their new mesh and ping one after
	/// another, one a frame, then the layer goes.
	/// </summary>
	public class WallUpgrade : Layer
	{
		private string m_type;
		private List<Vector3> m_walls;
		private int m_next;

		public WallUpgrade(string type)
		{
			m_type = type;
		}

		public override void init()
		{
			base.init();
			m_walls = WallManager.Instance.GetAllWallPositions(m_type);
			m_next = 0;
			units.states.TemplateState.playUpgradeSFX();
		}

		public override void update(float time)
		{
			if (m_next < m_walls.Count)
			{
				Vector3 pos = m_walls[m_next++];
				WallManager.Instance.UpgradeWall((int)pos.x, (int)pos.z);
			}
			else
			{
				LayerManager.Current.removeLayer(this);
			}
		}
	}
}
