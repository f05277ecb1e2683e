using Engine;

namespace combat
{
	/// <summary>
	/// Selecting mechs in combat from the idle layer: a tapped mech is selected through a
	/// CharacterSelected layer, with a CharacterDoubleTap above it for a moment, so that a second
	/// tap selects every mech. Built with combat/CharacterSelected.cs and CharacterDoubleTap.cs.
	/// An ability, power or reserve mech armed on the HUD opens its aiming layer above.
	/// </summary>
	public partial class Idle
	{
		/// <summary>
		/// When set, tapping the mech that is already the only one selected keeps the selection as
		/// it is instead of selecting it again (a second tap soon after still selects every mech).
		/// </summary>
		protected virtual bool TestSingleSelection
		{
			get { return true; }
		}

		/// <summary>
		/// A mech was tapped; data is its instance id.
		/// </summary>
		protected virtual void onCharacterSelect(object data)
		{
			if (TestSingleSelection && GroupControl.instance.SelectedUnits.Count == 1 && GroupControl.instance.isSelected((int)data))
			{
				LayerManager.Current.addLayer(new CharacterDoubleTap());
				return;
			}
			selectCharacter(this, data);
		}

		/// <summary>
		/// Selects the mech of id data alone: the mechs selected so far are let go, and the layer
		/// current (null when the caller removed its own layer already) gives way to a
		/// CharacterSelected layer, with a CharacterDoubleTap above it.
		/// </summary>
		public static void selectCharacter(Layer current, object data)
		{
			LayerManager layers = LayerManager.Current;
			if (current != null)
			{
				layers.removeLayer(current);
			}
			GroupControl.instance.hide();
			layers.addLayer(new CharacterSelected((int)data));
			layers.addLayer(new CharacterDoubleTap());
		}

		partial void onInit()
		{
			CombatDispatcher.instance.OnCharacterSelect += onCharacterSelectEvent;
			CombatDispatcher.instance.OnAbilityToggled += onAbilityToggled;
			CombatDispatcher.instance.OnPowerToggled += onPowerToggled;
			CombatDispatcher.instance.OnCharacterReinforcement += onCharacterReinforcement;
		}

		partial void onDeinit()
		{
			CombatDispatcher.instance.OnCharacterSelect -= onCharacterSelectEvent;
			CombatDispatcher.instance.OnAbilityToggled -= onAbilityToggled;
			CombatDispatcher.instance.OnPowerToggled -= onPowerToggled;
			CombatDispatcher.instance.OnCharacterReinforcement -= onCharacterReinforcement;
		}

		// A mech's ability, a support power or a reserve mech armed from the HUD: its aiming layer
		// goes on top, and hands back to this one when it is done.
		private void onAbilityToggled(int id, object data)
		{
			if (m_active)
			{
				LayerManager.Current.addLayer(new AbilityActive(id, data as PlayerAI));
			}
		}

		private void onPowerToggled(object data)
		{
			if (m_active && data != null)
			{
				LayerManager.Current.addLayer(new PowerActive(data));
			}
		}

		private void onCharacterReinforcement(object data)
		{
			if (m_active && (int)data != -1)
			{
				LayerManager.Current.addLayer(new ReinforcementActive((int)data));
			}
		}

		private void onCharacterSelectEvent(object data)
		{
			if (m_active)
			{
				onCharacterSelect(data);
			}
		}
	}
}
