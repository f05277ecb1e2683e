using System.Collections.Generic;
using units;
using units.states;

namespace combat.replay
{
	/// <summary>
	/// Recorded when the player starts aiming a unit's special ability. Played back, the unit shows
	/// that it aims (its AbilityStart animation); the AbilityExecute recorded after it casts.
	/// </summary>
	public class AbilityStart : combat.Event
	{
		private int m_owner;
		private int m_mech;

		public AbilityStart(int owner)
		{
			m_owner = owner;
			m_mech = Engine.ObjectManager.instance.getMechGameId(owner);
		}

		public override void execute()
		{
			StateDispatcher.setAnimation(m_owner, MechAnimController.EMode.AbilityStart, true);
		}

		public override List<object> save()
		{
			return new List<object> { "abilityStart", m_mech };
		}
	}
}
