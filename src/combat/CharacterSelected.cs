/*
 * Keeps an Idle layer for one selected character. It adds that id to GroupControl on init, removes
 * it on deinit, and watches for kills. When a selected unit dies and was the only one selected,
 * every layer is cleared and a new CharacterSelected is pushed for the first valid player mech.
 * Otherwise the dead unit is deselected and m_id moves to that mech.
 */
using UnityEngine;
using Engine;
using units;
using world;
using world.tutorial;

namespace combat
{
	public class CharacterSelected : Idle
	{
		int m_id;
		
		public CharacterSelected(int id)
		{
			m_id = id;
			// Subscribed in the constructor rather than in init; deinit is the one place it is
			// removed.
			CombatDispatcher.instance.OnUnitKilled += onUnitKilled;
		}

		public override void init ()
		{
			GroupControl.instance.addToSelected(m_id);
			base.init ();
		}
		public override void deinit ()
		{
			CombatDispatcher.instance.OnUnitKilled -= onUnitKilled;
			// The deselect is skipped once the combat state has gone.
			if (CombatState.instance != null)
			{
				GroupControl.instance.removeFromSelected(m_id);
			}
			base.deinit ();
		}

		void onUnitKilled(object data)
		{
			CombatDispatcher.UnitKilledData uk = (CombatDispatcher.UnitKilledData)data;

			bool localChar = GroupControl.instance.isSelected(uk.id);
			
			if (localChar && !uk.handled)
			{
				// Marking the kill as handled stops any later listener that checks this flag from
				// processing the same kill.
				uk.handled = true;
				
				bool lastCharacter = localChar && GroupControl.instance.SelectedUnits.Count == 1;
				if (lastCharacter)
				{
					CombatInstance.LayerManager.removeAll();
				}
				else
				{
					GroupControl.instance.removeFromSelected(uk.id);
				}
				// switch to living character
				if (ObjectManager.instance.PlayerMechs.Count > 0)
				{
					foreach (GameObject obj in ObjectManager.instance.PlayerMechs)
					{
						int id = obj.GetInstanceID();
						if (ObjectManager.instance.IsValidID(id))
						{
							// When other units are still selected, only m_id changes; the new mech
							// is not added to the selection here.
							if (lastCharacter)
							{
								if (CombatDispatcher.instance.OnCharacterSelect != null) CombatDispatcher.instance.OnCharacterSelect(id);
								CombatInstance.LayerManager.addLayer(new CharacterSelected(id));
							}
							else
							{
								m_id = id;
							}
							break;
						}
					}
				}
			}

		}
		
	}
}
