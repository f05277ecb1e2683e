/*
 * Runs a layer for the time a unit's special ability is in progress. When the ability raises
 * OnExit, the next update clears every layer and pushes CharacterSelected for this unit. Selecting
 * a different character does the same for that character. A world touch on a player mech raises
 * OnCharacterSelect, which leads into that same path.
 */
using UnityEngine;
using Engine;
using world;

namespace combat
{
	public class CharacterSpecialAbility : Engine.Layer
	{
		units.SpecialAbility m_specialAbility;
		int m_id;
		bool m_exit;
		
		public CharacterSpecialAbility(int id, units.SpecialAbility specialAbility)
		{
			m_specialAbility = specialAbility;
			m_id = id;
		}
		
		public override void init ()
		{
			base.init ();
			// A null ability is reported through Logger.Crash before any subscription is made.
			if (m_specialAbility == null) Logger.Crash("CharacterSpecialAbility null special ability");
			m_exit = false;
			m_specialAbility.OnExit += onAbilityExit;
			world.WorldInput.instance.OnStart += onWorldInputStart;
			CombatDispatcher.instance.OnCharacterSelect += onCharacterSelect;
		}
		
		public override void deinit ()
		{
			if (m_specialAbility != null)
			{
				m_specialAbility.OnExit -= onAbilityExit;
				m_specialAbility = null;
			}
			CombatDispatcher.instance.OnCharacterSelect -= onCharacterSelect;
			world.WorldInput.instance.OnStart -= onWorldInputStart;
			base.deinit ();
		}
		
		public override void update (float time)
		{
			base.update (time);
			
			if (m_exit)
			{
				// The exit is deferred from the OnExit callback to update, and it runs on each
				// update while m_exit is set.
				exitAbilityLayer(m_id);
			}
		}
		
		protected virtual void onCharacterSelect(object data)
		{
			int id = (int)data;
			// Selecting the same mech again keeps this layer.
			if (id != m_id)
			{
				exitAbilityLayer(id);
			}
		}
		
		void onWorldInputStart(Vector3 pos)
		{
			GameObject hit = utils.GroundUtils.getObject(pos);
			if (hit != null)
			{
				int index = ObjectManager.instance.PlayerMechs.IndexOf(hit);
				if (index >= 0)
				{
					CombatDispatcher.instance.OnCharacterSelect(hit.GetInstanceID());
				}
			}
		}
		
		void onAbilityExit()
		{
			m_exit = true;
		}
		
		void exitAbilityLayer(int id)
		{
			// Clears every layer before pushing CharacterSelected for the given id.
			CombatInstance.LayerManager.removeAll();
			CombatInstance.LayerManager.addLayer(new CharacterSelected(id));
		}
	}
}
