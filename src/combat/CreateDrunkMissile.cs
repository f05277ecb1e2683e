using UnityEngine;
using Engine;
using units;

namespace combat
{
	/// <summary>
	/// One missile of a missile swarm ability: it flies from the owner to its target, and where it
	/// lands the target takes the ability's damage (with the crit template, CritTemplate) and the
	/// ability counts the hit; with a radius the units around take the ability's radius damage.
	/// The target's marker goes when the missile leaves.
	/// </summary>
	public class CreateDrunkMissile : CombatEvent
	{
		private const string MISSILE_FX = "fx:prefabs/misc/DrunkMissile";
		private const float MISSILE_SPEED = 12f;

		private DrunkenMissiles m_ability;
		private AbilityTarget m_target;
		private SpecialAbilityTemplate m_template;
		private int m_lutIndex;
		private int m_numStartingTargets;

		public string CritTemplate;

		public CreateDrunkMissile(int owner, DrunkenMissiles ability, AbilityTarget target, SpecialAbilityTemplate template, int lutIndex, int numStartingTargets)
			: base(owner)
		{
			m_ability = ability;
			m_target = target;
			m_template = template;
			m_lutIndex = lutIndex;
			m_numStartingTargets = numStartingTargets;
		}

		public override void execute()
		{
			new DestroyUI(m_target.target).execute();
			ObjectManager.Store ownerStore = ObjectManager.instance.getStore(m_owner);
			if (ownerStore == null)
			{
				return;
			}
			Vector3 end = m_target.position;
			ObjectManager.Store targetStore = ObjectManager.instance.getStore(m_target.objId);
			if (targetStore != null)
			{
				end = targetStore.position;
			}
			Vector3 start = ownerStore.position + ownerStore.unitAi.BoundsCenter;
			float speed = m_template.Speed > 0f ? m_template.Speed : MISSILE_SPEED;
			float travelTime = Vector3.Distance(start, end) / speed;
			WeaponTemplate weapon = m_ability.getWeapon();
			string fx = (weapon != null && weapon.Projectile != null) ? weapon.Projectile : MISSILE_FX;
			ProjectileManager.Fire(fx, start, end, m_target.objId, travelTime, m_lutIndex);
			CombatInstance.EventQueue.addEvent(new Hit(this, end), travelTime);
		}

		/// <summary>
		/// The missile's landing, run by the queue when its flight is over.
		/// </summary>
		private class Hit : CombatEvent
		{
			private CreateDrunkMissile m_missile;
			private Vector3 m_position;

			public Hit(CreateDrunkMissile missile, Vector3 position) : base(missile.m_owner)
			{
				m_missile = missile;
				m_position = position;
			}

			public override void execute()
			{
				DrunkenMissiles ability = m_missile.m_ability;
				int targetId = m_missile.m_target.objId;
				ObjectManager.Store store = ObjectManager.instance.getStore(targetId);
				if (store != null && store.unitAi != null)
				{
					float damage = m_missile.m_template.getDamage(store.unitAi.Template.Id) + ability.DamageAddition();
					damage *= ability.DamageMultiplier(store.unitAi.Template.Id);
					DoDamage dmg = new DoDamage(m_owner, targetId, damage);
					dmg.Crit = m_missile.CritTemplate;
					dmg.execute();
					ability.hit(targetId, store);
					m_position = store.position;
				}
				if (ability.radius() > 0f && ability.radiusDamage() > 0f)
				{
					foreach (int id in ObjectManager.instance.getObjectsInCircle(m_position, ability.radius(), false))
					{
						if (id != targetId)
						{
							new DoDamage(m_owner, id, ability.radiusDamage()).execute();
						}
					}
				}
			}
		}
	}
}
