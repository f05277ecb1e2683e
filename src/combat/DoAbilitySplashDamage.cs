using System.Collections.Generic;
using UnityEngine;
using Engine;
using units;

namespace combat
{
	/// <summary>
	/// The splash of an ability's hit: every unit of the other side within the splash weapon's
	/// radius of the position, but the one hit directly, takes the weapon's damage scaled by the
	/// ability's multiplier for it and by the weapon's rolloff with distance (full at the centre,
	/// Rolloff at the edge).
	/// </summary>
	public class DoAbilitySplashDamage : CombatEvent
	{
		private Vector3 m_position;
		private SpecialAbility m_ability;
		private WeaponTemplate m_weapon;
		private int m_exclude;

		public string Crit;

		public DoAbilitySplashDamage(int owner, Vector3 position, SpecialAbility ability, WeaponTemplate weapon, int exclude)
			: base(owner)
		{
			m_position = position;
			m_ability = ability;
			m_weapon = weapon;
			m_exclude = exclude;
		}

		public override void execute()
		{
			ObjectManager.Store ownerStore = ObjectManager.instance.getStore(m_owner);
			bool playerTargets = ownerStore != null && !(ownerStore.unitAi is PlayerControlledAI);
			float radius = m_weapon.Radius;
			if (radius <= 0f)
			{
				return;
			}
			List<int> targets = ObjectManager.instance.getObjectsInCircle(m_position, radius, playerTargets);
			foreach (int id in targets)
			{
				if (id == m_exclude || id == m_owner)
				{
					continue;
				}
				ObjectManager.Store store = ObjectManager.instance.getStore(id);
				if (store == null || store.unitAi == null)
				{
					continue;
				}
				float dist = Mathf.Max(0f, (store.position - m_position).magnitude - store.radius);
				float falloff = Mathf.Lerp(1f, m_weapon.Rolloff, Mathf.Clamp01(dist / radius));
				float damage = m_weapon.Damage * m_ability.DamageMultiplier(store.unitAi.Template.Id) * falloff;
				DoDamage dmg = new DoDamage(m_owner, id, damage);
				dmg.Crit = Crit;
				dmg.Shieldamount = m_weapon.ShieldDamage * falloff;
				dmg.execute();
			}
		}
	}
}
