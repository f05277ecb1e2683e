/*
 * Mechbay screen for changing the centred mech's skin. slotUpdated and updateMech rebuild a table
 * of buttons. The first is a default button that removes the skin. Then comes one button for each
 * skin template that is valid for the mech and is either equipped or held in the home inventory. A
 * click goes through a SkinButton to equip. equip updates the local loadout, sends the matching
 * equip or unequip call, plays a sound, and informs the bay and any listeners. The buttons are
 * destroyed and rebuilt on every refresh and on dispose.
 */
using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// Skins of the centred mech: the skins the player owns that fit it, after a button for the
	/// mech's own look. Choosing one fits it at once.
	/// </summary>
	public class CustomizeBay : WorldBay
	{
		/// <summary>
		/// Set before opening to point the player at the skins; it is cleared once shown.
		/// </summary>
		public static bool HighlightSkin = false;

		private const string SKIN_TYPE = "Custom";
		private const string BUTTON_TEMPLATE = "UI/Combat/SkinButton";

		private Mech m_mech;
		private List<GameObject> m_buttons = new List<GameObject>();

		public CustomizeBay(MechBayController controller) : base(controller)
		{
		}

		protected override string ScreenName
		{
			get { return "Customize"; }
		}

		public override bool ShowMechStatus
		{
			get { return false; }
		}

		public override void dispose(Bay bay)
		{
			clearButtons();
			// The screen is hidden only when it is a separate object from m_mechBay.Screen. A
			// shared screen is left as it is.
			if (m_screen != null && m_mechBay != null && m_screen != m_mechBay.Screen)
			{
				m_screen.SetActive(false);
			}
			base.dispose(bay);
		}

		public override void slotUpdated()
		{
			base.slotUpdated();
			MechGridSlot slot = m_mechBay.MechGrid.currentMechGridSlot();
			if (slot == null)
			{
				// With no mech centred, the bay falls back to MainBay and m_mech keeps its old
				// value.
				setCurrentBay(new MainBay(m_mechBay));
				return;
			}
			m_mech = slot.Mech;
			buildSkins();
		}

		public override void updateMech()
		{
			buildSkins();
		}

		private void buildSkins()
		{
			clearButtons();

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			ComponentTemplate equipped;
			player.getMechLoadout(m_mech, false, false).TryGetValue(SKIN_TYPE, out equipped);

			Transform grid = UnityUtils.getTransform(m_screen, "UITable");
			// The default button is marked selected only when no skin is equipped.
			addButton(grid, null, equipped == null);
			foreach (ComponentTemplate template in ComponentTemplate.ComponentTemplates.Values)
			{
				if (template.Type != SKIN_TYPE || !template.isValidFor(m_mech.Template.Id))
				{
					continue;
				}
				// The equipped skin gets a button even when its inventory count is zero, so the
				// current choice is always shown.
				if (template == equipped || player.inventoryCount(template.Id) > 0)
				{
					addButton(grid, template, template == equipped);
				}
			}

			UITable table = grid.GetComponent<UITable>();
			if (table != null)
			{
				// Buttons were just added, so the table is asked to lay them out again.
				table.repositionNow = true;
			}

			// Index 1 is the first skin button, because index 0 is always the default button. With
			// only the default button, the flag stays set for a later build.
			if (HighlightSkin && m_buttons.Count > 1)
			{
				HighlightSkin = false;
				GameObject fx = UnityUtils.createUIObject("UI/Game/ButtonHighlight");
				fx.transform.parent = m_buttons[1].transform;
				fx.transform.localPosition = Vector3.zero;
				fx.transform.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// A null skin is the button that takes the skin off.
		/// </summary>
		private void addButton(Transform grid, ComponentTemplate skin, bool selected)
		{
			GameObject button = NGUITools.AddChild(grid.gameObject, TemplateCache.getTemplate(BUTTON_TEMPLATE));
			button.name = skin == null ? "Skin Default" : "Skin " + skin.Id;
			NGUIUtils.setLabel(button, "Label", skin == null ? Localizer.lookup("ui", "customize_defaultSkin") : skin.Name);
			UnityUtils.setActive(UnityUtils.getTransform(button, "Selected"), selected);
			SkinButton handler = new SkinButton(this, skin);
			NGUIUtils.setClick(button, handler.onClicked, true);
			m_buttons.Add(button);
		}

		private void clearButtons()
		{
			foreach (GameObject button in m_buttons)
			{
				Object.Destroy(button);
			}
			m_buttons.Clear();
		}

		private void equip(ComponentTemplate skin)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			ComponentTemplate equipped;
			player.getMechLoadout(m_mech, false, false).TryGetValue(SKIN_TYPE, out equipped);
			// Choosing the current skin, or choosing the default when none is equipped, changes
			// nothing and sends no call.
			if (equipped == skin)
			{
				return;
			}

			// The local loadout changes before the request, so anything that reads it right after,
			// such as the next buildSkins, already sees the new skin.
			player.MechData.setLoadout(m_mech.Id, Player.LOADOUT_CUSTOM, skin == null ? null : skin.Id);
			if (skin != null)
			{
				rpc.Mechs.equip(m_mech.Id, skin.Id);
			}
			else
			{
				// Reached only when equipped is not null, because a null skin with nothing
				// equipped returned above.
				rpc.Mechs.unequip(m_mech.Id, equipped.Id);
			}
			Engine.audio.AudioManager.Instance.queue("hangarEquipComponent", 0);

			m_mechBay.updateMech(m_mech);
			// The event is raised only when something listens, because invoking a null delegate
			// throws.
			if (UI.UIDispatcher.Instance.OnMechLoadoutChanged != null)
			{
				UI.UIDispatcher.Instance.OnMechLoadoutChanged();
			}
		}

		/// <summary>
		/// Binds one skin to its button, so the shared click hook can call equip with it. A null
		/// skin stands for the default button.
		/// </summary>
		private class SkinButton
		{
			private CustomizeBay m_bay;
			private ComponentTemplate m_skin;

			public SkinButton(CustomizeBay bay, ComponentTemplate skin)
			{
				m_bay = bay;
				m_skin = skin;
			}

			public void onClicked()
			{
				m_bay.equip(m_skin);
			}
		}
	}
}
