using Engine;
using world;

namespace units.states.structure
{
	/// <summary>
	/// The idle state of a structure that can be upgraded: a tap opens its menu (clicked), which
	/// offers the upgrade when the upgrade matrix has a next template.
	/// </summary>
	public class UpgradableIdleState : TemplateState
	{
		public UpgradableIdleState() {
		}

		public override void click() {
			clicked();
		}

		protected virtual void clicked() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(UpgradableStructureContextMenu));
		}
	}
}
