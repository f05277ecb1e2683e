/*
 * State machine for a pad that can be asked to save user data; the save runs once, after the
 * current update.
 */
using UnityEngine;
using Engine;
using world;

namespace units.states.pad
{
	public class PadStateMachine : Statemachine
	{
		private bool m_save;
		
		public PadStateMachine(GameObject owner, string tag)
			: base(owner, tag) {
		}
		
		public bool Save {
			set { m_save = value; }
		}
		
		public override State.EResult update(float time) {
			State.EResult result = base.update(time);
			if (m_save) {
				// Cleared before saving, so one request gives exactly one save.
				m_save = false;
				UserSerialization.save();
			}
			return result;
		}
	}
}
