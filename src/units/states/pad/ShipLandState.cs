/*
 * State for a ship landing on a pad; it succeeds when its timer runs out and then asks the owning
 * pad machine to save.
 */
using UnityEngine;
using Engine;
using settings;

namespace units.states.pad
{
	public class ShipLandState : TemplateState
	{
		private PadStateMachine m_statemachine;
		private float m_timeout;
		
		public ShipLandState() {
		}
		
		public override void initState(Statemachine statemachine, StateMachineTemplate.StateTemplate template, ObjectTemplate objectTemplate, ProgressBar bar, bool init) {
			base.initState(statemachine, template, objectTemplate, bar, init);
			// The cast yields null if the machine isn't a PadStateMachine, and update would then
			// throw when setting Save.
			m_statemachine = statemachine as PadStateMachine;
		}
		
		/// <summary>
		/// Always reports null as its update data.
		/// </summary>
		public override object UpdateData {
			get {
				return null;
			}
		}
		
		public override State.EResult update(float time) {
			m_timeout -= time;
			if (m_timeout <= 0) {
				// The save runs in PadStateMachine.update after this state's result has been
				// handled.
				m_statemachine.Save = true;
				return State.EResult.ESuccess;
			}
			return base.update(time);
		}
	}
}
