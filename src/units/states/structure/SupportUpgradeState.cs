/*
 * Upgrade state for a support structure: while upgrading it still answers the support-queue query,
 * which then reports the pre-upgrade level's size, and clicking opens the support upgrade context
 * menu.
 */
using UnityEngine;
using Engine;
using settings;
using world;

namespace units.states.structure
{
public class SupportUpgradeState : UpgradeState
	{
		public SupportUpgradeState()
		{
		}
		
		public override void click() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(SupportUpgradeContextMenu));
		}
		
		public override State.EResult enter(object data) {
			// Registered here and removed in exit, so no handler stays registered after the state
			// is left; base.enter then registers the upgrading handler that queueSize checks.
			StateDispatcher.instance.OnGetSupportQueue += onGetSupportQueue;
			return base.enter(data);
		}
		
		public override void exit(Statemachine.EExitState exitState) {
			StateDispatcher.instance.OnGetSupportQueue -= onGetSupportQueue;
			base.exit(exitState);
		}
		
		private void onGetSupportQueue(int id, ref object data) {
			data = SupportIdleState.queueSize(Owner.GetInstanceID());
		}
	}
}
