using System.Collections.Generic;
using UnityEngine;
using Engine;

namespace combat
{
	/// <summary>
	/// Moves the targeting markers of an ability's targets onto the units they mark (or onto the
	/// target's position when it names no unit), scaled by how often each unit is picked.
	/// </summary>
	public class UpdateTargets : CombatEvent
	{
		private List<AbilityTarget> m_targets;

		public UpdateTargets(List<AbilityTarget> targets) : base(0)
		{
			// A copy, so the ability may drop targets before the queue runs this.
			m_targets = new List<AbilityTarget>(targets);
		}

		public override void execute()
		{
			foreach (AbilityTarget target in m_targets)
			{
				if (target.target == null)
				{
					continue;
				}
				ObjectManager.Store store = ObjectManager.instance.getStore(target.objId);
				if (store != null)
				{
					target.setPosition(store);
					target.target.transform.localScale = AbilityTarget.getScale(target.objId, m_targets);
				}
				else
				{
					target.updatePosition(target.position);
				}
			}
		}
	}
}
