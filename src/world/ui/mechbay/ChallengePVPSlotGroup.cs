/*
 * Challenge version of the PVP slot group: createSlot builds ChallengePVPSlot objects, and each
 * slot's health bar stays at full instead of showing the player's stored health.
 */
using utils;
using UI;
using UnityEngine;
using settings;

namespace world.ui.mechbay
{
	public class ChallengePVPSlotGroup : PVPSlotGroup
	{
		public ChallengePVPSlotGroup(GameObject screen, PVPBay bay, string group) : base(screen, bay, group)
		{
		}
		
		protected override PVPSlot createSlot(GameObject parent, PVPBay bay, PVPSlotGroup slotGroup, int index)
		{
			return new ChallengePVPSlot(parent, bay, slotGroup, index);
		}
		
		/// <summary>
		/// Left empty, so changes in this group never write the team order to the player's mech
		/// data.
		/// </summary>
		public override void saveClientOrder()
		{
		}
	}
	
	public class ChallengePVPSlot : PVPSlot
	{
		public ChallengePVPSlot(GameObject parent, PVPBay bay, PVPSlotGroup slotGroup, int index) : base(parent, bay, slotGroup, index)
		{
		}

		public override void updateHealth(Player player)
		{
			if (!ClientSettings.POWER_CELLS) {
				m_slider.value = 1;
			}
		}
	}
}
