/*
 * Mature production state for a pad that supplies a fresh three-element resource array on each
 * enter and suppresses the inherited idle animation.
 */
using UnityEngine;
using Engine;
using settings;
using world;

namespace units.states.pad
{
	public class PadMatureState : production.MatureState
	{
		private int[] m_resources;
		private float m_checkResourcesTimeout;
		
		public PadMatureState() {
		}
		
		public override State.EResult enter(object data) {
			// A new zeroed array on each enter, so counts don't carry over between visits.
			m_resources = new int[3];
			return base.enter(data);
		}
		
		public override State.EResult update(float time) {
			m_checkResourcesTimeout -= time;
			return base.update(time);
		}

		protected override void startIdleAnim() {
			// hack to stop idle animations playing that mess stuff up.
		}

		protected override int[] getResources() {
			return m_resources;
		}
	}
}
