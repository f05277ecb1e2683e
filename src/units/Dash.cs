/*
 * Moves the owner mech through a chain of selected targets, hitting each one in turn and ending
 * back at its starting point. execute appends a return target holding the start position, and then
 * sets up the first leg. Each update slides the mech along the current leg, pauses after each hit,
 * and on arrival damages the front target, removes it and plans the next leg from m_targets. With
 * a line bonus, units crossed during the current leg also take scaled damage. A single-target
 * overkill dash waits two seconds invulnerable first, then deals multiplied damage and takes a
 * scaled cooldown.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using utils;
using combat;
using world;
using units;
using units.states;

namespace units {

	public class Dash : SpecialAbility {

		/// <summary>
		/// Ids already hit by line damage on the current leg, so each unit takes line damage once
		/// per leg; cleared when a new leg starts.
		/// </summary>
		private List<int> m_targetIds;
		/// <summary>
		/// Splash weapon fired at the owner's position on every hit; stays null when the adjusted
		/// radius is zero.
		/// </summary>
		private WeaponTemplate m_radiusWeapon;

		Vector3 m_sourcePos;
		Vector3 m_destPos;
		/// <summary>
		/// Last position sent, paired with the next one in MoveToAndRotate.
		/// </summary>
		Vector3 m_previousDashPos;

		/// <summary>
		/// m_time is the full duration of the current leg, and m_timeout counts it down to zero.
		/// </summary>
		float m_time = 0f;
		float m_timeout = 0f;
		float m_pause;
		float m_speed;
		float m_lineDamageMultiplier;
		private int m_lutIndex = 10;
		
		int m_hits = 0;
		bool m_overkill = false;
		/// <summary>
		/// Seconds left in the invulnerable wait before an overkill dash starts moving.
		/// </summary>
		float m_preOverkillTimeout = 0f;
		
		public Dash(int owner, Mech mech, string template) : base(owner, mech, template) {
			m_speed = m_template.Speed;
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			m_speed *= ComponentUtils.abilitySpeedMultiplier(mech, player.MechData);
			
			// Radius is (AOERadius + addition) * multiplier, for example (4 + 1) * 1.2 = 6; a
			// result of 0 disables the splash weapon.
			float radius = m_template.AOERadius;
			radius += ComponentUtils.abilityRadiusAddition(mech, player.MechData);
			radius *= ComponentUtils.abilityAbilityRadiusMultiplier(mech, player.MechData);
			if (radius != 0) {
				m_radiusWeapon = new WeaponTemplate();
				m_radiusWeapon.Radius = radius;
				m_radiusWeapon.Damage = m_template.getDamage(null);
				m_radiusWeapon.HitSFX = "dashAoEHit";
				m_radiusWeapon.Rolloff = 0.5f;
				
				float damage = ComponentUtils.abilityRadiusDamageMultiplier(mech, player.MechData);
				// A multiplier of 0 leaves the damage unchanged rather than zeroing it; 1.5 turns
				// 20 into 30.
				if (damage != 0) {
					m_radiusWeapon.Damage *= damage;
				}
			}
			
			// Zero turns off line damage and its effect in update.
			m_lineDamageMultiplier = ComponentUtils.abilityLineDamageBonus(mech, player.MechData);
						m_lutIndex = ComponentUtils.LUTIndex(mech, player.MechData, 3);
		}
		
		public override DragSelector getSelector(Vector3 anchor) {
			return new MultiTargetObjectDragSelector(Owner, m_mech, anchor, m_template);
		}

		public override bool execute() {
			bool ret = base.execute();
			
			ObjectManager.Store store = ObjectManager.instance.getStore(Owner);
			if (store != null) {
				if (m_lineDamageMultiplier != 0) {
					m_targetIds = new List<int>(m_targets.Count);
				}
				
				// Checked before the return target is appended, so the count is the player's own
				// selection.
				if (m_template.OverkillDamageMultiplier != 0 && m_targets.Count == 1) {
					m_overkill = true;
					m_preOverkillTimeout = 2f;
					CombatInstance.EventQueue.addEvent(new SendMessage(Owner, BodyModule.ENABLE_INVULNERABLE));
				}
				
				// Disabling is blocked for the whole dash; dispose allows it again.
				store.unitAi.allowDisable(false);
				
				if (m_template.DontTriggerSpawners) {
					store.unitAi.allowSpawnTrigger(false);
				}
				
				// Must stay paired with the unsubscribe in dispose, or the handler outlives the
				// ability.
				CombatDispatcher.instance.OnCanCollectRepair += onCanCollectRepair;

				// objId int.MinValue marks the return leg: setupNextDash uses its stored position
				// as the destination, and hitTarget deals no damage for it.
				AbilityTarget target = new AbilityTarget();
				target.objId = int.MinValue;
				target.target = null;
				target.position = store.position;
				m_targets.Add(target);
			}
			CombatInstance.EventQueue.addEvent(new EnableTrail(Owner, m_lutIndex, true));
			
			setupNextDash();
			return ret;
		}

		/// <summary>
		/// Restores both AI flags and sends DISABLE_INVULNERABLE whether or not execute changed
		/// them.
		/// </summary>
		public override void dispose() {			
			clearAllAbilityAnims();
			ObjectManager.Store store = ObjectManager.instance.getStore(Owner);
			if (store != null) {
				store.unitAi.allowDisable(true);
				store.unitAi.allowSpawnTrigger(true);
			}
			CombatDispatcher.instance.OnCanCollectRepair -= onCanCollectRepair;
			base.dispose();
			
			m_targetIds = null;
			m_radiusWeapon = null;
			
			CombatInstance.EventQueue.addEvent(new SendMessage(Owner, BodyModule.DISABLE_INVULNERABLE));
			CombatInstance.EventQueue.addEvent(new EnableTrail(Owner, 0, false));
		}
		
		protected override float cooldown() {
			float ret = base.cooldown();
			if (m_overkill) {
				ret *= m_template.OverkillCooldownMultiplier;
			}
			return ret;
		}
		
		public override bool update(float time) {
			if (m_targets != null) {
				// During the overkill wait there is no movement or line damage; invulnerability
				// ends when the timer crosses zero.
				if (m_preOverkillTimeout > 0) {
					m_preOverkillTimeout -= time;
					if (m_preOverkillTimeout <= 0) {
						CombatInstance.EventQueue.addEvent(new SendMessage(Owner, BodyModule.DISABLE_INVULNERABLE));
					}
				} else {
					if (m_pause > 0) {
						m_pause -= time;
						if (m_pause <= 0) {
							clearAllAbilityAnims();
						}
					} else {
						m_timeout -= time;
						// Fraction of the leg covered: with m_time 0.5 and m_timeout 0.2, pc =
						// 0.6. A zero-length leg jumps straight to its end.
						float pc = (m_time == 0 ? 1 : 1 - m_timeout/m_time);
						pc = Mathf.Clamp(pc, 0, 1);
						Vector3 newDashPos = Vector3.Lerp(m_sourcePos, m_destPos, pc);
						CombatInstance.EventQueue.addEvent(new MoveToAndRotate(Owner, newDashPos, m_previousDashPos));
						m_previousDashPos = newDashPos;
						if (BipedController.OnBipedMove != null) {	
							BipedController.OnBipedMove(Owner, m_destPos);
						}
						// On arrival, a false return from setupNextDash means no legs remain, so
						// the ability reports itself finished.
						if (m_timeout <= 0) {
							hitTarget();
							if (!setupNextDash()) {
								return true;
							}
						}
					}
					// Runs during post-hit pauses as well as while moving, sampling the line from
					// the leg start to the current position.
					if (m_lineDamageMultiplier != 0) {
						hitNeighbours();
						CombatInstance.EventQueue.addEvent(new combat.DashLineFX(m_sourcePos, m_destPos, m_lutIndex));
					}
				}
				CombatInstance.EventQueue.addEvent(new UpdateTargets(m_targets));
			}
			return base.update(time);
		}
		
		private void clearAllAbilityAnims() {
			StateDispatcher.setAnimation(Owner, MechAnimController.EMode.Ability01, false);
			StateDispatcher.setAnimation(Owner, MechAnimController.EMode.Ability02, false);
			StateDispatcher.setAnimation(Owner, MechAnimController.EMode.Ability03, false);
		}
		
		private void hitNeighbours() {
			ObjectManager.Store storeSource = ObjectManager.instance.getStore(Owner);
			if (storeSource != null) {
				// Uses the owner's radius as the width of the line.
				List<int> ids = ObjectManager.instance.getObjectsOnLine(m_sourcePos, storeSource.position, storeSource.radius, false);
				foreach (int id in ids) {
					// Selected targets are skipped here because they take full damage when their
					// leg ends.
					if (!inTargetList(id) && !m_targetIds.Contains(id)) {
						hitTarget(storeSource, id, m_lineDamageMultiplier);
						m_targetIds.Add(id);
					}
				}
			}
		}
		
		private bool inTargetList(int id) {
			foreach (AbilityTarget t in m_targets) {
				if (t.objId == id) {
					return true;
				}
			}
			return false;
		}
		
		
		
		/// <summary>
		/// num is taken before removal. With three targets plus the return target, the hits see num
		/// 4 (PauseTimeout, Ability01), then 3 (Ability02), then 2 (FinalPauseTimeout, Ability01).
		/// The return leg sees num 1 and sets no pause.
		/// </summary>
		private void hitTarget() {
			int num = m_targets.Count;
			
			if (m_targets.Count > 0) {
				CombatInstance.EventQueue.addEvent(new DestroyUI(m_targets[0].target));
				int targetId = m_targets[0].objId;
				if (targetId != int.MinValue) {
					ObjectManager.Store store = ObjectManager.instance.getStore(Owner);
					hitTarget(store, targetId, 1.0f);
				}
				m_targets.RemoveAt(0);
				
				if (num > 1) {
					if (num == 2) {
						m_pause = m_template.FinalPauseTimeout;
					} else {
						m_pause = PauseTimeout;
					}
					
					if (num % 2 == 0) {
						StateDispatcher.setAnimation(Owner, MechAnimController.EMode.Ability01, true);
					} else {
						StateDispatcher.setAnimation(Owner, MechAnimController.EMode.Ability02, true);
					}
				}
			}
		}
		
		/// <summary>
		/// Damage is (base + m_damageAddition) * DamageMultiplier * overkill multiplier *
		/// damageMultiplier; for example (100 + 20) * 1 * 3 * 1 = 360, or 180 for a line hit at
		/// 0.5. The splash is queued even when the target store is missing.
		/// </summary>
		private void hitTarget(ObjectManager.Store ownerStore, int targetId, float damageMultiplier) {
			ObjectManager.Store store = ObjectManager.instance.getStore(targetId);
			if (store != null) {
				float damage = m_template.getDamage(null);
				damage += m_damageAddition;
				damage *= DamageMultiplier(store.unitAi.Template.Id);
				if (m_overkill) {
					damage *= m_template.OverkillDamageMultiplier;	
				}
				damage *= damageMultiplier;
				
				CombatState.instance.AbilityHistory.addToHistory(Owner, targetId);
				CombatInstance.EventQueue.addEvent(new SpecialAbilityBonus(targetId, this));
				DoDamage dmg = new DoDamage(Owner, targetId, damage);
				dmg.Crit = m_crit;
				CombatInstance.EventQueue.addEvent(dmg);
				CombatInstance.EventQueue.addEvent(new PlaySound("dashHit", Owner));
				if (ownerStore != null) {
					ownerStore.unitAi.Target = targetId;
				}
				CombatInstance.EventQueue.addEvent(new CreateDashHitFX(Owner, targetId, m_lutIndex));
			}
			if (m_radiusWeapon != null) {
				ObjectManager.Store storeOwner = ObjectManager.instance.getStore(Owner);
				if (storeOwner != null) {
					DoAbilitySplashDamage damageEvent = new DoAbilitySplashDamage(Owner, storeOwner.position, this, m_radiusWeapon, targetId);
					damageEvent.Crit = m_crit;
					CombatInstance.EventQueue.addEvent(damageEvent);
					CombatInstance.EventQueue.addEvent(new CreateFXLUT("fx:prefabs/hitfx/DarkEnergyBallAHitFX", ownerStore.position, ownerStore.rotation, m_lutIndex));
				}
			}
		}
		
		public override void hit(int targetId, ObjectManager.Store targetStore) {
			base.hit(targetId, targetStore);
			m_hits++;
		}
		
		/// <summary>
		/// Discards front targets whose store is gone, together with their UI, and stops at the
		/// return target or the first live one. A return position exactly equal to Vector3.zero
		/// counts as no destination.
		/// </summary>
		private bool setupNextDash() {
			if (m_targets.Count > 0) {
				ObjectManager.Store destStore = null;
				ObjectManager.Store sourceStore = ObjectManager.instance.getStore(Owner);
				if (sourceStore == null) { // guard
					return false;
				}

				Vector3 overridePos = Vector3.zero;
				while (destStore == null && m_targets.Count > 0) {
					if (m_targets[0].objId == int.MinValue) {
						overridePos = m_targets[0].position;
						break;
					}
					destStore = ObjectManager.instance.getStore(m_targets[0].objId);
					if (destStore == null) {
						CombatInstance.EventQueue.addEvent(new DestroyUI(m_targets[0].target));
						m_targets.RemoveAt(0);
					} else {
						break;
					}
				}

				if (destStore != null || overridePos != Vector3.zero) {
					m_sourcePos = sourceStore.position;
					Vector3 v;
					if (destStore == null) {
						m_destPos = overridePos;
					} else {
						m_destPos = destStore.position;
						v = m_destPos - m_sourcePos;
						v.Normalize();
						// From source (0,0,0) toward a target at (10,0,0), the side offset gives
						// (10,0,1.5), and extending 2 along the new direction gives about
						// (11.98,0,1.8).
						const float hitNear = 2f;
						
						const float hitOffset = 1.5f;// just to the side, so we dont just hit the target dead ahead.
						Vector3 offset = Vector3.Cross(v, Vector3.up);
						offset *= hitOffset;
						m_destPos += offset;
						v = m_destPos - m_sourcePos; // update direction
						v.Normalize();
						
						v *= hitNear; // reduce length of dash to hit at tip, not core of target
						m_destPos += v;
					}
					if (m_targetIds != null) {
						m_targetIds.Clear();
					}
					
					v = m_destPos - m_sourcePos;
					float dist = v.magnitude;
					// Duration is distance / speed: 12 units at speed 24 takes 0.5 seconds.
					m_time = dist * (1.0f / m_speed);
					m_timeout = m_time;
					
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// While subscribed, forces the owner's repair-collection value to 1.
		/// </summary>
		private void onCanCollectRepair(int id, ref float val) {
			if (id == Owner) {
				val = 1f;
			}
		}
	}
}
