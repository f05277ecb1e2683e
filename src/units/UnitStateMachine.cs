/*
 * Lets outside code request a state change, which is applied at the start of the next update in
 * place of running the current state.
 */
using UnityEngine;
using Engine;

namespace units
{
	public class UnitStateMachine : Statemachine
	{
		private string m_nextState;

		public UnitStateMachine(GameObject owner, string tag)
			: base(owner, tag) {
		}

		public void setNextState(string name) {
			m_nextState = name;
		}

		public override State.EResult update(float time) {
			if (m_nextState != null) {
				string nextState = m_nextState;
				// Cleared before setState, so a request made while switching is kept for the
				// following update.
				m_nextState = null;
				return setState(nextState);
			}
			return base.update(time);
		}
	}
}
