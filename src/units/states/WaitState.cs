/*
 * Reports success once a fixed number of seconds has passed since the state was entered; the
 * countdown is reset on each enter.
 */
using Engine;
using settings;

namespace units.states
{
	public class WaitState : State
	{
		private float m_seconds;
		private float m_timeout;
		
		public WaitState(string success, float seconds) : base(success, string.Empty) {
			m_seconds = seconds;
		}
		
		public override State.EResult enter(object data) {
			m_timeout = m_seconds;
			return base.enter(data);
		}
		
		public override State.EResult update(float time) {
			m_timeout -= time;
			// Overshoot is ignored: with 1 second and 0.4 s updates, success comes on the third
			// update, at -0.2.
			if (m_timeout <= 0.0f) {
				return State.EResult.ESuccess;
			}
			return base.update(time);
		}
	}
}
