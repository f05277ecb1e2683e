/*
 * Runs the aiming step of a mech's special ability as an input layer. On init it subscribes to
 * combat-dispatcher and world-input events. If the ability exists, it also gathers potential
 * targets from the selector's callback and gives each one a SelectionRenderer. Each update
 * recolours those targets by whether the target's distance, minus its radius, is within the
 * ability range. The first world touch activates the drag through base.start; before that, update
 * only checks that the owner still exists. Selecting a character, toggling a power or ability, or
 * calling reinforcements swaps this layer for another, and deinit undoes every subscription and
 * clears the remaining highlights.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using utils;
using world;
using units;
using world.tutorial;
using combat;

namespace combat
{
	public class AbilityActive : SpecialAbilityDrag
	{
		/// <summary>
		/// Keyed by Unity instance ID, and created in init only when a special ability exists;
		/// update and onPotentialTarget both rely on it being there.
		/// </summary>
		Dictionary<int,GameObject> m_potentialTargets;
		PlayerAI m_playerai;
		/// <summary>
		/// Stays false until the first world-input start, so base.update is not run before the drag
		/// begins.
		/// </summary>
		bool m_active;
		/// <summary>
		/// Set by onSpecialAbilityComplete, and update removes the layer on its next tick.
		/// </summary>
		bool m_complete;
		Color m_inRange;
		Color m_almostInRange;
		
		public AbilityActive(int id, PlayerAI playerai) : base(id, Vector3.zero)
		{
			m_active = false;
			m_complete = false;
			m_playerai = playerai;
		}
		
		/// <summary>
		/// Static, so it is shared by all instances; when true, dropped targets are set to white
		/// instead of faded out.
		/// </summary>
		public static bool IsLowDetail = false;
		
		public override void init ()
		{
			base.init ();
			CombatDispatcher.instance.OnAbilityToggled += onAbilityToggled;
			CombatDispatcher.instance.OnCharacterSelect += onCharacterSelect;
			CombatDispatcher.instance.OnPowerToggled += onPowerToggled;
			CombatDispatcher.instance.OnCharacterReinforcement += onCharacterReinforcement;
			CombatDispatcher.instance.OnSpecialAbilityComplete += onSpecialAbilityComplete;
			world.WorldInput.instance.OnStart += onWorldInputStart;
			// The colours are picked once per init from the quality settings: the valid colour for
			// in range and the invalid colour for out of range.
			m_inRange = InitQualitySettings.UseHighDetailSelection ? SelectionRenderer.VALID_COLOR : SelectionRenderer.VALID_COLOR_LOW_DETAIL;
			m_almostInRange =InitQualitySettings.UseHighDetailSelection ? SelectionRenderer.INVALID_COLOR : SelectionRenderer.INVALID_COLOR_LOW_DETAIL;
			if (SpecialAbility != null)
			{
				m_potentialTargets = new Dictionary<int,GameObject>();
				Engine.audio.AudioManager.Instance.queue(m_playerai.Mech.Template.SelectSFX);
				// Sends the selector's target reports into m_potentialTargets through
				// onPotentialTarget.
				Selector.OnPotentialTarget = onPotentialTarget;
				CombatUI.Instance.setAbilityToggle(Owner);
				UI.UIDispatcher.tip(SpecialAbility.Tip);
			}
		}
		
		public override void deinit ()
		{
			// clean up PotentialTargets feedback
			if (m_potentialTargets != null)
			{
				foreach(KeyValuePair<int,GameObject> pair in m_potentialTargets)
				{
					if (pair.Value != null)
					{
						if(IsLowDetail)
						{
							setColor(pair.Value, Color.white);
						}
						else
						{
							pair.Value.GetComponent<SelectionRenderer>().FadeOut();
						}
					}
				}
				// Setting this to null makes a repeated deinit skip the highlight cleanup.
				m_potentialTargets = null;
			}
			
			// clean up events
			CombatUI.Instance.setAbilityToggle(-1);
			CombatDispatcher.instance.OnAbilityToggled -= onAbilityToggled;
			CombatDispatcher.instance.OnCharacterSelect -= onCharacterSelect;
			CombatDispatcher.instance.OnPowerToggled -= onPowerToggled;
			CombatDispatcher.instance.OnCharacterReinforcement -= onCharacterReinforcement;
			CombatDispatcher.instance.OnSpecialAbilityComplete -= onSpecialAbilityComplete;
			world.WorldInput.instance.OnStart -= onWorldInputStart;
			UI.UIDispatcher.tip(null);
			m_playerai = null;
			base.deinit ();
		}
		
		public override void update (float time)
		{
			Engine.ObjectManager.Store sourceStore = Engine.ObjectManager.instance.getStore(Owner);
			
			// must be first test
			if (m_complete)
			{
				// The layer is removed without repainting; the highlights are cleared in deinit.
				CombatInstance.LayerManager.removeLayer(this);
				return;
			}
			if (m_active)
			{
				base.update(time);
			}
			else
			{
				// Before activation, a missing owner store removes the layer. Once active,
				// base.update still runs, and the highlight loop below is skipped while the store
				// is null.
				if (sourceStore == null)
				{
					CombatInstance.LayerManager.removeLayer(this);
					return;
				}
			}
			if (Selector != null)
			{
				Selector.highlightTargets();
				if (sourceStore != null)
				{
					foreach(KeyValuePair<int,GameObject> pair in m_potentialTargets)
					{
						if (pair.Value != null)
						{
							Engine.ObjectManager.Store targetStore = Engine.ObjectManager.instance.getStore(pair.Key);
							if (targetStore == null)
							{
								// A target whose store has gone is cleared in the same way deinit
								// clears it, but it stays in the dictionary.
								if(IsLowDetail)
								{
									setColor(pair.Value, Color.white);
								}
								else
								{
									pair.Value.GetComponent<SelectionRenderer>().FadeOut();
								}
								continue;
							}
							// Example: a target 10 units from the owner with radius 2 gives 8,
							// which counts as in range when AbilityRangePlusRadius is at least 8.
							float distance = Vector3.Distance(targetStore.position, sourceStore.position);
							distance -= targetStore.radius;
							if (distance <= Selector.AbilityRangePlusRadius)
							{
								setColor(pair.Value,m_inRange);
							}
							else
							{
								setColor(pair.Value,m_almostInRange);
							}
							// While the tutorial flag is on, the target whose truncated x position
							// equals HIDE_HIGHLIGHT turns black (high detail) or white. Every
							// other target is forced to the in-range colour, whatever its
							// distance.
							if (TutorialAbilityIdle.HIDE_HIGHLIGHT_ACTIVE)
							{
								if (TutorialAbilityIdle.HIDE_HIGHLIGHT == (int)(targetStore.position.x))
								{
									setColor(pair.Value,InitQualitySettings.UseHighDetailSelection?Color.black:Color.white);
								}
								else
								{
									setColor(pair.Value,m_inRange);
								}
							}
						}
					}
				}
			}
		}
		
		void onWorldInputStart(Vector3 pos)
		{
			if(!m_active)
			{
				m_active = true;
				// Only the first touch starts the drag; later starts are ignored for as long as
				// this layer lives.
				base.start(pos);
			}
		}
		
		void onAbilityToggled(int id, object data)
		{
			// With a valid selection the ability is dispatched. Otherwise a null execute is sent
			// and this layer is removed. A toggle for a different mech then pushes a fresh
			// AbilityActive for that id.
			if(Selector.validForDispatch())
			{
				dispatchAbility();
			}
			else
			{
				CombatDispatcher.instance.OnSpecialAbilityExecute(id, null);
				Engine.LayerManager.Current.removeLayer(this);
			}
			
			if (id != Owner)
			{
				Engine.LayerManager.Current.addLayer(new AbilityActive(id, data as PlayerAI));
			}
		}
		
		void onCharacterSelect(object data)
		{
			// ability cancel
			CombatDispatcher.instance.OnSpecialAbilityExecute(Owner, null);
			Engine.LayerManager.Current.removeLayer(this);
			
			// dispatch next layer
			Idle.selectCharacter(null,data);
		}

		void onPowerToggled(object data)
		{
			// ability cancel
			CombatDispatcher.instance.OnSpecialAbilityExecute(Owner, null);
			Engine.LayerManager.Current.removeLayer(this);
			Engine.LayerManager.Current.addLayer(new PowerActive(data));
		}
		
		void onCharacterReinforcement(object data)
		{
			// ability cancel
			Engine.LayerManager.Current.removeLayer(this);
			// Unlike the other cancel paths, this one sends no OnSpecialAbilityExecute before the
			// swap.
			CombatInstance.LayerManager.addLayer(new ReinforcementActive((int)data));
		}
		
		void onSpecialAbilityComplete(int id, object data)
		{
			// Only a completion for this owner that carries null data ends the layer.
			if (id == Owner && data == null)
			{
				m_complete = true;
			}
		}
		
		void onPotentialTarget(GameObject obj, bool valid)
		{
			int id = obj.GetInstanceID();
			if (valid && Engine.ObjectManager.instance.IsValidID(id))
			{
				// A repeated valid report for the same id is ignored, so FadeIn runs once per
				// target.
				if (!m_potentialTargets.ContainsKey(id))
				{
					obj.AddMissingComponent<SelectionRenderer>().FadeIn();
					m_potentialTargets.Add(id, obj);
				}
			}
			else if (m_potentialTargets.ContainsKey(id))
			{
				// An invalid report, or an id that ObjectManager rejects, drops a target that is
				// already tracked; ids that were never added are ignored.
				if (m_potentialTargets[id] != null)
				{
					if (IsLowDetail)
					{
						setColor(m_potentialTargets[id], Color.white);
					}
					else
					{
						SelectionRenderer renderer = m_potentialTargets[id].GetComponent<SelectionRenderer>();
						if (renderer != null)
						{
							renderer.FadeOut();
						}
					}
				}
				m_potentialTargets.Remove(id);
			}
		}
		
		/// <summary>
		/// Does nothing when the object has no SelectionRenderer.
		/// </summary>
		void setColor(GameObject obj, Color col)
		{
			SelectionRenderer sr = obj.GetComponent<SelectionRenderer>();
			if (sr != null)
			{
				sr.SetColor(col);
			}
		}
		
	}

}
