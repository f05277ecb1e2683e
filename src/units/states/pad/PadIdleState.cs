/*
 * Idle state for a pad: clicking opens the pad idle context menu, and entering runs an immediate
 * zero-length update.
 */
using UnityEngine;
using Engine;
using settings;
using world;

namespace units.states.pad
{
	public class PadIdleState : TemplateState
	{
		private const float CHECK_TIMEOUT = 0.5f;
		
		private float m_checkTimeout;
		
		public PadIdleState() {
		}
		
		public override State.EResult enter(object data) {
			m_checkTimeout = 0.0f;
			base.enter(data);
			// The result of base.enter is discarded; this update's result is what is returned.
			return update(0f);
		}
		
		public override State.EResult update(float time) {
			m_checkTimeout -= time;
			return base.update(time);
		}
		
		public override void click() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(PadIdleContextMenu));
		}
	}
}
