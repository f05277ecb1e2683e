using Engine;
using world;

namespace units.states.structure
{
	/// <summary>
	/// The idle state of a structure that can be upgraded: a tap opens its menu (clicked), which
	/// offers the upgrade when the upgrade matrix has a next template. A structure standing idle
	/// meets the caps that require its template (OnCapTest).
	/// </summary>
	public class UpgradableIdleState : TemplateState
	{
		public UpgradableIdleState() {
		}

		public override State.EResult enter(object data) {
			StateDispatcher.instance.OnCapTest += onCapTest;
			return base.enter(data);
		}

		public override void exit(Statemachine.EExitState exitState) {
			StateDispatcher.instance.OnCapTest -= onCapTest;
			base.exit(exitState);
		}

		private void onCapTest(string templateId, ref bool handled) {
			if (templateId == m_objectTemplate.Id) {
				handled = true;
			}
		}

		public override void click() {
			clicked();
		}

		protected virtual void clicked() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(UpgradableStructureContextMenu));
		}
	}
}
