/*
 * Runs the targeting drag for one unit's special ability as a layer. init asks CombatDispatcher
 * for the ability, builds its selector and a range circle, and starts listening to world input at
 * once when PlayerAI.TOGGLE_ABILITIES is false. Each update lowers a timeout, refreshes the
 * selector and target positions, and fires the ability when time runs out, the target cap is
 * reached or the selector reports completion; releasing input fires it too. dispatchAbility sets
 * m_successful, which deinit reads to decide whether the targets and the ability are torn down.
 * Wait is a separate layer that removes itself after a set number of seconds.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine;
using units;


namespace combat
{
	public class SpecialAbilityDrag : Engine.Layer {
		
		public class TargetValidator {
			public int target;
			public bool valid;
		}
		
		SpecialAbility m_specialAbility;
		DragSelector m_selector;
		GameObject m_abilityDecal;
		Vector3 m_start;
		/// <summary>
		/// Set from the ability's TargetingTimeout in start and lowered by the time passed to each
		/// update.
		/// </summary>
		float m_timeout;
		int m_owner;
		/// <summary>
		/// Set once the ability is handed to OnSpecialAbilityExecute; deinit then keeps the targets
		/// and the ability alive, because they have been passed on.
		/// </summary>
		bool m_successful;
		
		public SpecialAbilityDrag(int id, Vector3 start) {
			m_start = start;
			m_owner = id;
		}
		
		public override void init() {
			base.init();
			// The dispatcher fills in data.ability; if it stays null, nothing else is set up and
			// the next update removes the layer.
			CombatDispatcher.SpecialAbilityData data = new CombatDispatcher.SpecialAbilityData();
			CombatDispatcher.instance.OnSpecialAbilityStart(m_owner,data);
			m_specialAbility = data.ability;
			if(m_specialAbility != null) {
				m_selector = m_specialAbility.getSelector(Vector3.zero);
				Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(m_owner);
				Transform xform = entry.obj.transform;
				// The circle radius is the selector's range plus radius, the same value
				// onWorldInputMove measures the ground point against.
				m_abilityDecal = utils.GameUtils.CreateCircle(xform, m_selector.AbilityRangePlusRadius);
				
				// When TOGGLE_ABILITIES is off, the drag begins right away at the constructor's
				// start point; otherwise the circle stays visible and start is not called here.
				m_abilityDecal.SetActive(PlayerAI.TOGGLE_ABILITIES);
				if(!PlayerAI.TOGGLE_ABILITIES) {
					start(m_start);
				}
			}
		}
		
		public override void deinit() {
			// These handlers are removed even if start never added them; removing a handler that
			// was never added does nothing for a C# event.
			world.WorldInput.instance.OnEnd -= onWorldInputEnd;
			world.WorldInput.instance.OnMove -= onWorldInputMove;
			
			if (m_abilityDecal != null) {
				GameObject.Destroy(m_abilityDecal);
			}
			if(m_selector != null) {
				if(!m_successful) {
					m_selector.killTargets();
				}
				m_selector.dispose();
			}
			
			if(!m_successful && m_specialAbility != null) {
				m_specialAbility.dispose();
			}
			
			m_selector = null;
			m_specialAbility = null;
			
			m_abilityDecal = null;
			
			base.deinit();
		}
		
		public override void update(float time) {
			base.update(time);
			
			ObjectManager.Store store = ObjectManager.instance.getStore(m_owner);
			if(m_specialAbility == null || store == null) {
				// The layer ends itself if the ability is missing, the owner has no store, or the
				// owner's AI says the ability is not ready.
				CombatInstance.LayerManager.removeLayer(this);
			} else if(!store.unitAi.AbilityReady()) {
				CombatInstance.LayerManager.removeLayer(this);
			} else {
				m_timeout -= time;
				
				m_selector.updateFromTime(time);
				if(CombatDispatcher.instance.OnAbilityTargetingTimeout != null)
					CombatDispatcher.instance.OnAbilityTargetingTimeout(m_timeout);
				updateTargets(m_selector.Targets);
				// Example: with MaxTargets 3, the third target makes Count 3, so on this update
				// the abilityMax sound plays and the ability fires.
				bool maxtargets = m_selector.Targets.Count >= m_specialAbility.MaxTargets;
				if(m_timeout <= 0 || maxtargets || m_selector.IsComplete) {
					if(maxtargets) {
						Engine.audio.AudioManager.Instance.queue("abilityMax");
					}
					dispatchAbility();
				}
			}
		}
		
		/// <summary>
		/// Targets whose object has no store are disposed but stay in the list; every other target
		/// is moved to match its object's store.
		/// </summary>
		public static void updateTargets(List<AbilityTarget> targets) {
			foreach (AbilityTarget target in targets) {
				ObjectManager.Store store = ObjectManager.instance.getStore(target.objId);
				if (store == null) {
					target.dispose();
				} else {
					target.setPosition(store);
				}
			}
		}
		
		protected DragSelector Selector { get { return m_selector; } }
		
		protected void start(Vector3 pos) {
			m_start = pos;
			world.WorldInput.instance.OnEnd += onWorldInputEnd;
			world.WorldInput.instance.OnMove += onWorldInputMove;
			
			if(m_specialAbility != null) {
				CombatState.Replay.addEvent(new combat.replay.AbilityStart(m_owner));
				m_timeout = m_specialAbility.TargetingTimeout;
				
				// update ability to current mouse position
				onWorldInputMove(m_start);
				
				m_selector.updateFromTime(0.0f); // sets IsComplete if the selector is done with its drag
				if(CombatDispatcher.instance.OnSpecialAbilityBegin != null)
					CombatDispatcher.instance.OnSpecialAbilityBegin(m_owner, m_specialAbility);
			}
		}
		
		protected int Owner { get { return m_owner; } }
		protected SpecialAbility SpecialAbility { get { return m_specialAbility; } }
		
		/// <summary>
		/// With no execute handler the layer only removes itself; m_successful stays false, so
		/// deinit kills the targets and disposes the ability.
		/// </summary>
		protected void dispatchAbility() {
			if (CombatDispatcher.instance.OnSpecialAbilityExecute == null) {
				CombatInstance.LayerManager.removeLayer(this);
				return;
			}
			
			m_successful = true;
			
			// The selector gets a last update and the target positions are synced before the list
			// goes to the ability and runs; the replay then records the selector.
			m_selector.updateFromDispatch();
			updateTargets(m_selector.Targets);
			m_specialAbility.Targets = m_selector.Targets;
			CombatDispatcher.instance.OnSpecialAbilityExecute(m_owner, m_specialAbility);
			m_specialAbility.replayEvent(m_selector);
			
			// remove this first or we'll clear out the stall ability that CombatDispatcher may have launched
			SpecialAbility ability = m_specialAbility;
			CombatInstance.LayerManager.removeLayer(this);
			
			// The local copy is used because deinit clears m_specialAbility; a StallAI ability
			// gets a CharacterSpecialAbility layer only when TOGGLE_ABILITIES is off.
			if (!PlayerAI.TOGGLE_ABILITIES && ability.Template.StallAI) {
				CombatInstance.LayerManager.addLayer(new CharacterSpecialAbility(m_owner, ability));
			}
		}
		
		/// <summary>
		/// Releasing input always fires the ability, and then calls the tutorial's cancel handler
		/// with null.
		/// </summary>
		void onWorldInputEnd(Vector3 pos) {
			dispatchAbility();
			if (world.tutorial.TutorialManager.OnAbilityCanceled != null) {
				world.tutorial.TutorialManager.OnAbilityCanceled(null);
			}
		}
		
		void onWorldInputMove(Vector3 pos) {
			ObjectManager.Entry playerEntry = ObjectManager.instance.getEntry(m_owner);
			if(playerEntry != null) {
				Vector3 vec = utils.GroundUtils.getGroundPosition(pos);
				
				if (!PlayerAI.TOGGLE_ABILITIES)
				{
					// The circle shows only while the ground point lies beyond this range; with a
					// range of 10, a point 12 away shows it and a point 8 away hides it.
					float abilityRange = m_selector.AbilityRangePlusRadius;
						
					if(Vector3.Distance(vec, playerEntry.transform.position) > abilityRange) {
						// show decal
						m_abilityDecal.SetActive(true);
					} else {
						// hide decal
						m_abilityDecal.SetActive(false);
					}
				}
				
				// The selector gets both the raw input position and its projection onto the
				// ground.
				m_selector.updateFromTouch(pos, vec);
			}
		}
	}
		
	/// <summary>
	/// Counts down the given seconds and ends once they reach zero or less; a subclass that
	/// overrides done must remove the layer itself, or done is called again on every update.
	/// </summary>
	public class Wait : Engine.Layer {
		float m_seconds;
		
		public Wait(float seconds) {
			m_seconds = seconds;
		}
		
		public override void update(float time) {
			m_seconds -= time;
			if (m_seconds <= 0) {
				done();
			}
			base.update(time);
		}
		
		protected virtual void done() {
			CombatInstance.LayerManager.removeLayer(this);
		}
	}
}
