using Engine;
using UnityEngine;

namespace units.states.structure
{
	/// <summary>
	/// A structure of the opponent's base that is being upgraded: it stands in upgrade
	/// scaffolding and its AI hears OnEnemyStructureUpgrading (a turret then starts in its
	/// upgrading state and does not fight).
	/// </summary>
	public class EnemyUpgradeState : TemplateState
	{
		private GameObject m_scaffolding;

		public EnemyUpgradeState() {
		}

		public override State.EResult enter(object data) {
			Owner.BroadcastMessage("OnEnemyStructureUpgrading", SendMessageOptions.DontRequireReceiver);
			m_scaffolding = UnitFactory.CreateScaffolding(Owner, m_objectTemplate.Size, true);
			return base.enter(data);
		}

		public override void exit(Statemachine.EExitState exitState) {
			if (m_scaffolding != null) {
				m_scaffolding.SendMessage("PackUp");
				m_scaffolding = null;
			}
			base.exit(exitState);
		}
	}
}
