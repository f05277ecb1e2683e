using System.Collections.Generic;

namespace combat.replay
{
	/// <summary>
	/// Recorded when a shot of a live battle was a critical hit (the crit shown on its target). Played
	/// back, the shooter's weapon makes its next shot on that target a critical hit
	/// (Weapon.criticalHit), as a replay rolls none of its own.
	/// </summary>
	public class Crit : combat.Event
	{
		private int m_owner;
		private int m_target;
		// both as the record keeps them, while they stand
		private string m_ownerKey;
		private string m_targetKey;

		public Crit(int owner, int target)
		{
			m_owner = owner;
			m_target = target;
			m_ownerKey = Replay.unitKey(owner);
			m_targetKey = Replay.unitKey(target);
		}

		public override void execute()
		{
			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(m_owner);
			if (entry != null && entry.unitAi != null && entry.unitAi.Weapon != null)
			{
				entry.unitAi.Weapon.criticalHit(m_target);
			}
		}

		public override List<object> save()
		{
			return new List<object> { "crit", m_ownerKey, m_targetKey };
		}
	}
}
