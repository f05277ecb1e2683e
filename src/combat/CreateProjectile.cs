using UnityEngine;
using Engine;

namespace combat
{
	/// <summary>
	/// Sends the tracer or projectile of a shot from the barrel the weapon fires from to its
	/// target unit, or to a point on the ground. It is what is seen; the damage comes on its own.
	/// </summary>
	public class CreateProjectile : CombatEvent
	{
		private int m_target;
		private Vector3 m_position;
		private WeaponTemplate m_template;

		public CreateProjectile(int owner, int target, WeaponTemplate template) : base(owner)
		{
			m_target = target;
			m_template = template;
		}

		public CreateProjectile(int owner, Vector3 position, WeaponTemplate template) : base(owner)
		{
			m_target = 0;
			m_position = position;
			m_template = template;
		}

		public override void execute()
		{
			ObjectManager.Store ownerStore = ObjectManager.instance.getStore(m_owner);
			if (ownerStore == null)
			{
				return;
			}
			Vector3 start = ownerStore.position + ownerStore.unitAi.BoundsCenter;
			if (ownerStore.unitAi.Weapon != null)
			{
				Transform bone = ownerStore.unitAi.Weapon.currentFiringBone();
				if (bone != null)
				{
					start = bone.position;
				}
			}
			Vector3 end = m_position;
			if (m_target != 0)
			{
				ObjectManager.Store targetStore = ObjectManager.instance.getStore(m_target);
				if (targetStore == null)
				{
					return;
				}
				end = targetStore.position + targetStore.unitAi.BoundsCenter;
			}

			if (m_template.Tracer != null)
			{
				ProjectileManager.Fire(m_template.Tracer, start, end, m_target, m_template.LUTIndex);
			}
			else if (m_template.Projectile != null)
			{
				ProjectileManager.Fire(m_template.Projectile, start, end, m_target, m_template.ArcTime, m_template.LUTIndex);
			}
		}
	}
}
