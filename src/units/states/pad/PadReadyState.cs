/*
 * Ready production state for a pad: entering lands the ship with the entry data, and a failed
 * collection opens the pad idle context menu.
 */
using UnityEngine;
using Engine;
using settings;
using world;
using units.states;

namespace units.states.pad
{
	public class PadReadyState : production.ReadyState
	{
		private int[] m_resources;
		
		public PadReadyState() {
		}
		
		public override State.EResult enter(object data) {
			m_resources = new int[3];
			// The owner must carry a HomePadComponent; GetComponent returns null otherwise and the
			// land call throws.
			HomePadComponent comp = Owner.GetComponent<HomePadComponent>();
			comp.land(0.01f, m_objectTemplate, data);
			return base.enter(data);
		}
		
		protected override int[] getResources() {
			return m_resources;
		}

		protected override void unableToCollect() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(PadIdleContextMenu));
		}
	}
}
