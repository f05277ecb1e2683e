using units;

namespace combat.replay
{
	/// <summary>
	/// Recorded when a unit's special ability is cast, with the selector that picked its targets.
	/// Played back, the unit starts the ability again (CombatDispatcher.OnSpecialAbilityStart),
	/// gets the selector's targets and runs it (OnSpecialAbilityExecute) as the cast did.
	/// SelectPlayerUnits tells that the selector picked units of the player's side.
	/// </summary>
	public class AbilityExecute : combat.Event
	{
		private int m_owner;
		private DragSelector m_selector;
		private bool m_selectPlayerUnits;

		public AbilityExecute(int owner, DragSelector selector, bool selectPlayerUnits)
		{
			m_owner = owner;
			m_selector = selector;
			m_selectPlayerUnits = selectPlayerUnits;
		}

		public bool SelectPlayerUnits
		{
			get { return m_selectPlayerUnits; }
		}

		public override void execute()
		{
			if (CombatDispatcher.instance.OnSpecialAbilityStart == null ||
				CombatDispatcher.instance.OnSpecialAbilityExecute == null)
			{
				return;
			}
			CombatDispatcher.SpecialAbilityData data = new CombatDispatcher.SpecialAbilityData();
			CombatDispatcher.instance.OnSpecialAbilityStart(m_owner, data);
			SpecialAbility ability = data.ability;
			if (ability == null)
			{
				return;
			}
			m_selector.updateFromDispatch();
			ability.Targets = m_selector.Targets;
			CombatDispatcher.instance.OnSpecialAbilityExecute(m_owner, ability);
		}
	}
}
