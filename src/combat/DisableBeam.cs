using UnityEngine;
using Engine;

namespace combat
{
	/// <summary>
	/// A beam that puts what it holds out of action: the target is disabled (its unit AI's
	/// setDisabled) while the beam is on it and restored when the beam leaves it. Targets that
	/// cannot be disabled are refused by UnitAI.validateTarget.
	/// </summary>
	public class DisableBeam : Beam
	{
		public DisableBeam(GameObject owner, string template) : base(owner, template)
		{
		}

		protected override void enable(int targetId)
		{
			base.enable(targetId);
			setDisabled(targetId, true);
		}

		protected override void disable()
		{
			int target = getTarget();
			base.disable();
			if (target != 0)
			{
				setDisabled(target, false);
			}
		}

		private static void setDisabled(int targetId, bool disabled)
		{
			ObjectManager.Store store = ObjectManager.instance.getStore(targetId);
			if (store != null && store.unitAi != null)
			{
				store.unitAi.setDisabled(disabled);
			}
		}
	}
}
