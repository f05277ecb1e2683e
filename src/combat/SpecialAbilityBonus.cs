using Engine;
using units;

namespace combat
{
	/// <summary>
	/// Tells a special ability that it has hit a target (a dash reaching one of its targets):
	/// the ability counts the hit and the combat hears of it (SpecialAbility.hit). Nothing
	/// happens when the target is already gone.
	/// </summary>
	public class SpecialAbilityBonus : Event
	{
		private int m_target;
		private SpecialAbility m_ability;

		public SpecialAbilityBonus(int target, SpecialAbility ability)
		{
			m_target = target;
			m_ability = ability;
		}

		public override void execute()
		{
			ObjectManager.Store store = ObjectManager.instance.getStore(m_target);
			if (store != null && m_ability != null)
			{
				m_ability.hit(m_target, store);
			}
		}
	}
}
