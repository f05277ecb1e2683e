using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// The component list of the player's inventory: the parts the player owns and has not fitted,
	/// that suit the slot type of the rig. A part is fitted on the rig (equip) free of cost, or
	/// sold back for its refund.
	/// </summary>
	public class Inventory : Storage
	{
		public Inventory(GameObject stats, LoadoutBay bay) : base(stats, bay)
		{
		}

		public override bool isInventory
		{
			get { return true; }
		}

		public override string getButtonLabel(int index, ComponentTemplate template, Mech mech)
		{
			return Localizer.lookup("ui", "mechbayContext_equip");
		}

		/// <summary>
		/// Fitting a part from the inventory costs nothing.
		/// </summary>
		public override int[] getCost(ComponentTemplate template)
		{
			return null;
		}

		public override int[] getSellCost(ComponentTemplate template)
		{
			return template.Refund();
		}

		/// <summary>
		/// Fits the part on the rig shown in the mech bay: the loadout is changed locally and the
		/// rig refreshed before the equip call goes to the server.
		/// </summary>
		public override void execute(ComponentTemplate template, MechBayController controller)
		{
			Mech mech = controller.MechGrid.currentMechGridSlot().Mech;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			player.MechData.setLoadout(mech.Id, Player.getComponentTypeIndex(template.Type), template.Id);
			controller.updateMech(mech);
			Engine.audio.AudioManager.Instance.queue("hangarEquipComponent", 0);
			rpc.Mechs.equip(mech.Id, template.Id);

			if (UI.UIDispatcher.Instance.OnMechLoadoutChanged != null)
			{
				UI.UIDispatcher.Instance.OnMechLoadoutChanged();
			}
		}

		/// <summary>
		/// Every owned part of the slot type that suits the rig and is not the one fitted.
		/// </summary>
		protected override void addComponents(Mech mech, string type, bool showMore)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Dictionary<string, ComponentTemplate> loadout = player.getMechLoadout(mech, false, false);
			ComponentTemplate equipped = null;
			if (loadout != null)
			{
				loadout.TryGetValue(type, out equipped);
			}

			foreach (KeyValuePair<string, ComponentTemplate> pair in ComponentTemplate.ComponentTemplates)
			{
				ComponentTemplate template = pair.Value;
				if (template != equipped && player.inventoryCount(template.Id) > 0 && valid(mech, type, template))
				{
					m_components.Add(template);
				}
			}
		}
	}
}
