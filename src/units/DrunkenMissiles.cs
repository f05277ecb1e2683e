/*
 * Fires one missile per target, front to back, after an initial wind-up. The constructor chooses
 * the weapon (a loadout component's AbilityWeapon replaces the base one) and computes the splash
 * radius. update keeps the owner facing the front target, waits PreShotTime, then calls killNext
 * once per ShotTime, which queues a missile and removes that target. The ability ends when no
 * targets remain.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using combat;
using world;
using world.tutorial;

namespace units {

	public class DrunkenMissiles : SpecialAbility {
		private WeaponTemplate m_weaponTemplate;
		private float m_timeout;
		private float m_preTimeout;
		
		private float m_radius;
		private float m_radiusDamage;
		private int m_hits;
		
		int m_lutIndex;
		
		public DrunkenMissiles(int owner, Mech mech, string template) : base(owner, mech, template) {
			m_weaponTemplate = base.getWeapon();
						
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Dictionary<string,object> loadout = player.MechData.getLoadout(mech.Id);
			if (loadout != null) {
				// If several loadout components set AbilityWeapon, the last one in iteration order
				// wins.
				foreach (KeyValuePair<string, object> pair in loadout) {		
					settings.ComponentTemplate cTemplate = settings.ComponentTemplate.getComponentTemplate(pair.Value.ToString());
					if (cTemplate.AbilityWeapon != null) {
						m_weaponTemplate = WeaponTemplate.Templates[cTemplate.AbilityWeapon];
					}
				}
			}
			
			// Radius is (weapon radius + addition) * multiplier, for example (3 + 1) * 1.5 = 6.
			m_radius = m_weaponTemplate.Radius;
			m_radius += ComponentUtils.abilityRadiusAddition(mech, player.MechData);
			m_radius *= ComponentUtils.abilityAbilityRadiusMultiplier(mech, player.MechData);
			
			m_radiusDamage = ComponentUtils.abilityRadiusDamage(mech, player.MechData);
			
			m_preTimeout = m_weaponTemplate.PreShotTime;

			m_lutIndex = ComponentUtils.LUTIndex(mech, player.MechData, 3);
		}		
		
		public override void hit(int targetId, ObjectManager.Store targetStore) {
			base.hit(targetId, targetStore);
			m_hits++;
			CombatState.instance.AbilityHistory.addToHistory(Owner, targetId);
		}
		
		public override float radius() {
			return m_radius;
		}
		
		public override float radiusDamage() {
			return m_radiusDamage;
		}
		
		public override bool update(float time) {
			// The base result is not used; completion depends only on the target list emptying.
			base.update(time);
			if (m_targets != null) {
				if (m_targets.Count == 0) {
					return true;
				}
				CombatInstance.EventQueue.addEvent(new UpdateTargets(m_targets));
				
				if (BipedController.OnBipedLook != null) {
					ObjectManager.Store storeTarget = ObjectManager.instance.getStore(m_targets[0].objId);
					if (storeTarget != null) {
						BipedController.OnBipedLook(Owner, storeTarget.position);
					}
				}
				
				if (m_preTimeout > 0) {
					m_preTimeout -= time;
				} else if (m_timeout > 0) {
					m_timeout -= time;
				} else {
					killNext();	
				}
			}
			return false;
		}
		
		public override float decalRadius() {
			return Mathf.Max(1f, m_weaponTemplate.Radius);
		}
		
		protected override float cooldown() {
			float pc = 1;
			
			float cooldown = base.cooldown();
			if (m_template.DynamicCooldown) {
				// Cooldown scales with how many targets were chosen: 3 of 6 maximum halves it.
				pc = (float)m_numStartingTargets/m_template.MaxTargets;
			}
			return pc * cooldown;
		}
		
		public override float DamageMultiplier(string targetTemplate) {
			if (m_numStartingTargets < TutorialManager.MIN_TARGETS) {
				return 0.01f; // during tutorial, we always want to not kill the last enemy, so we have time for the objective!
			}
			return base.DamageMultiplier(targetTemplate);
		}
		
		public override WeaponTemplate getWeapon() {
			return m_weaponTemplate;
		}
		
		private void killNext() {
			CreateDrunkMissile createMissile = new CreateDrunkMissile(Owner, this, m_targets[0], m_template, m_lutIndex, m_numStartingTargets);
			createMissile.CritTemplate = m_crit;
			CombatInstance.EventQueue.addEvent(createMissile);
			m_targets.RemoveAt(0);
			
			// The next target waits a full ShotTime after this shot.
			m_timeout = m_weaponTemplate.ShotTime;
		}
	}
}
