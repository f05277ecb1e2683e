using settings;

namespace combat
{
	/// <summary>
	/// Shows that a shot of the owner was a critical hit on the target (the crit text over it); a
	/// live battle's record keeps it, for its replay's weapon to hit as hard.
	/// </summary>
	public class CriticalHit : CombatEvent
	{
		private int m_target;

		public CriticalHit(int owner, int target) : base(owner)
		{
			m_target = target;
		}

		public int Target
		{
			get { return m_target; }
		}

		public override void execute()
		{
			CritTemplate.doFX(m_owner, m_target);
			if (CombatState.Mode == CombatState.EMode.Live && CombatState.Replay != null)
			{
				CombatState.Replay.addEvent(new combat.replay.Crit(m_owner, m_target));
			}
		}
	}
}
