using System.Collections.Generic;
using UnityEngine;

namespace combat
{
	/// <summary>
	/// A launcher whose missiles sit in its rack (the owner's bones "Missile_01", "Missile_02",
	/// ...): each launch hides the next missile, and a reload fills the rack again.
	/// </summary>
	public class MissileLauncher : Weapon
	{
		private List<Transform> m_missiles = new List<Transform>();
		private int m_fired;

		public MissileLauncher(GameObject owner, string template) : base(owner, template, null)
		{
			for (int i = 1; ; ++i)
			{
				Transform missile = utils.UnityUtils.getTransform(owner, "Missile_0" + i);
				if (missile == null)
				{
					break;
				}
				m_missiles.Add(missile);
			}
		}

		public override ShotResult shoot(int targetId)
		{
			ShotResult result = base.shoot(targetId);
			if (result == ShotResult.Tracer)
			{
				launched();
			}
			return result;
		}

		public override ShotResult shoot(Vector3 position)
		{
			ShotResult result = base.shoot(position);
			if (result == ShotResult.Tracer)
			{
				launched();
			}
			return result;
		}

		public override void update(float time)
		{
			base.update(time);
			if (m_fired > 0 && (m_stage == EStage.Reload || m_stage == EStage.RackReload))
			{
				foreach (Transform missile in m_missiles)
				{
					missile.gameObject.SetActive(true);
				}
				m_fired = 0;
			}
		}

		private void launched()
		{
			if (m_fired < m_missiles.Count)
			{
				m_missiles[m_fired].gameObject.SetActive(false);
				m_fired++;
			}
		}
	}
}
