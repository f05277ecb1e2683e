using System.Collections.Generic;
using units;

namespace combat.replay
{
	/// <summary>
	/// Recorded when a unit's special ability is cast, with the selector that picked its targets.
	/// Played back, the unit starts the ability again (CombatDispatcher.OnSpecialAbilityStart),
	/// gets the selector's targets and runs it (OnSpecialAbilityExecute) as the cast did.
	/// SelectPlayerUnits tells that the selector picked units of the player's side. The record keeps
	/// the unit and the targets by their game ids (Replay.unitKey, the same in every run) with the
	/// targets' places; a replay's cast from the record gets those targets.
	/// </summary>
	public class AbilityExecute : combat.Event
	{
		private int m_owner;
		private DragSelector m_selector;
		private bool m_selectPlayerUnits;
		private List<AbilityTarget> m_targets;
		// the cast as the record keeps it, while its units stand
		private List<object> m_saved;

		public AbilityExecute(int owner, DragSelector selector, bool selectPlayerUnits)
			: this(owner, selector.Targets, selectPlayerUnits)
		{
			m_selector = selector;
		}

		public AbilityExecute(int owner, List<AbilityTarget> targets, bool selectPlayerUnits)
		{
			m_owner = owner;
			m_targets = targets;
			m_selectPlayerUnits = selectPlayerUnits;
			m_saved = new List<object> { "ability", Engine.ObjectManager.instance.getMechGameId(owner), selectPlayerUnits };
			foreach (AbilityTarget target in targets)
			{
				m_saved.Add(new List<object> { Replay.unitKey(target.objId), target.position.x, target.position.y, target.position.z });
			}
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
			if (m_selector != null)
			{
				m_selector.updateFromDispatch();
				ability.Targets = m_selector.Targets;
			}
			else
			{
				foreach (AbilityTarget target in m_targets)
				{
					target.create();
				}
				ability.Targets = m_targets;
			}
			CombatDispatcher.instance.OnSpecialAbilityExecute(m_owner, ability);
		}

		public override List<object> save()
		{
			return new List<object>(m_saved);
		}
	}
}
