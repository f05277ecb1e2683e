using UnityEngine;
using world;

namespace combat
{
	/// <summary>
	/// A chain gun: its barrels have to spin up for Windup seconds before it fires, and spin down
	/// over Winddown seconds once it has not been asked to fire for WinddownDelay seconds.
	/// </summary>
	public class ChainWeapon : Weapon
	{
		private const float MAX_SPIN_SPEED = 1080f;

		private float m_spin;
		private float m_idle;
		private bool m_firing;

		public ChainWeapon(GameObject owner, string template, Mech mech) : base(owner, template, mech)
		{
		}

		public override ShotResult shoot(int targetId)
		{
			m_firing = true;
			if (m_spin < 1f)
			{
				return ShotResult.None;
			}
			return base.shoot(targetId);
		}

		public override ShotResult shoot(Vector3 position)
		{
			m_firing = true;
			if (m_spin < 1f)
			{
				return ShotResult.None;
			}
			return base.shoot(position);
		}

		public override void update(float time)
		{
			if (m_firing)
			{
				m_idle = 0f;
				m_spin = Template.Windup > 0f ? Mathf.Min(1f, m_spin + time / Template.Windup) : 1f;
			}
			else
			{
				m_idle += time;
				if (m_idle >= Template.WinddownDelay)
				{
					m_spin = Template.Winddown > 0f ? Mathf.Max(0f, m_spin - time / Template.Winddown) : 0f;
				}
			}
			m_firing = false;
			base.update(time);
		}

		public override void displayUpdate(float time)
		{
			base.displayUpdate(time);
			if (FiringFXList == null)
			{
				return;
			}
			float angle = m_spin * MAX_SPIN_SPEED * time;
			foreach (FiringFX fx in FiringFXList)
			{
				if (fx.Barrel != null)
				{
					fx.Barrel.Rotate(new Vector3(0f, 0f, angle));
				}
			}
		}

		public override void halt()
		{
			m_firing = false;
			base.halt();
		}
	}
}
