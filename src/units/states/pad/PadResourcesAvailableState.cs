/*
 * Resources-available state for a pad that lands the ship on entry and uses a trading-port locale
 * key for its resource text.
 */
using units.states;
using settings;
using world;
using UnityEngine;
using Engine;

namespace units.states.pad
{
	public class PadResourcesAvailableState : ResourcesAvailableState
	{
		/// <summary>
		/// Allocated once per instance, unlike the ready and mature pad states, which reallocate on
		/// enter.
		/// </summary>
		private int[] m_resources = new int[3];
		
		public PadResourcesAvailableState() {
		}
		
		public override State.EResult enter(object data) {
			HomePadComponent comp = Owner.GetComponent<HomePadComponent>();
			// Landing happens before base.enter.
			comp.land(0.01f, m_objectTemplate, data);
			return base.enter(data);
		}
		
		protected override int[] getResources() {
			return m_resources;
		}

		protected override string ResourcesLocale {
			get {
				return "merit:tradingPortResources";
			}
		}
	}
}
