/*
 * Take-off state for a ship on a pad that uses TemplateState's template-driven behaviour
 * unchanged.
 */
using UnityEngine;
using Engine;
using settings;

namespace units.states.pad
{
	public class ShipTakeOffState : TemplateState
	{
		public ShipTakeOffState() {
		}
	}
}
