using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;
using UI;

namespace world.ui.mechbay
{
	/// <summary>
	/// The repair screen of one mech: its slots offer the plasma repairs and the repair drones. A
	/// repair bought starts the mech's repair on the widescreen bay and closes the screen.
	/// </summary>
	public class RepairMechController : MonoBehaviour
	{
		/// <summary>The mech the screen repairs.</summary>
		public string MechId;

		private List<RepairSlot> m_slots = new List<RepairSlot>();

		/// <summary>
		/// Opens the screen (shape UI/Game/RepairMech) for the mech: "Slot Plasma" repairs it,
		/// "Slot Drone N" sells the Nth repair drone (the boosts with a RepairBonus), "Slot All"
		/// repairs every damaged mech.
		/// </summary>
		public static RepairMechController Create(Mech mech)
		{
			GameObject screen = NGUIUtils.Create("UI/Game/RepairMech", 1);
			RepairMechController controller = screen.AddComponent<RepairMechController>();
			controller.MechId = mech.Id;
			return controller;
		}

		private void Start()
		{
			NGUIUtils.setLabel(gameObject, "Label Header", Localizer.lookup("ui", "mechRepair_header", Localizer.sub("value", Player.getPlayer(UserSerialization.ELocation.Home).MechData.getMech(MechId).Template.Name)));
			NGUIUtils.setClick(gameObject, "Button Close", close);
			m_slots.Add(new PlasmaRepairSlot(UnityUtils.getTransform(gameObject, "Slot Plasma"), MechId, this));
			int index = 0;
			foreach (BoostTemplate template in BoostTemplate.BoostTemplates.Values)
			{
				Transform panel = UnityUtils.getTransform(gameObject, "Slot Drone " + (index + 1));
				if (template.RepairBonus != 0f && panel != null)
				{
					m_slots.Add(new DroneRepairSlot(panel, template, MechId, this, false, index++));
				}
			}
			m_slots.Add(new PlasmaRepairAllSlot(UnityUtils.getTransform(gameObject, "Slot All"), MechId, this));
			foreach (RepairSlot slot in m_slots)
			{
				slot.init();
			}
		}

		public GameObject getScreen()
		{
			return gameObject;
		}

		public void close()
		{
			GameObject.Destroy(gameObject);
		}

		/// <summary>
		/// A drone now repairs the mech: the bay shows its repair start and the screen closes.
		/// </summary>
		public void dronePurchased()
		{
			Mech mech = Player.getPlayer(UserSerialization.ELocation.Home).MechData.getMech(MechId);
			if (UIDispatcher.Instance.OnWidescreenStartMechRepair != null)
			{
				UIDispatcher.Instance.OnWidescreenStartMechRepair(mech);
			}
			close();
		}
	}
}
