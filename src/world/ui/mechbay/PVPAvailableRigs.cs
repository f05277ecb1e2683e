/*
 * Builds the grid of rig thumbnails the player picks from when filling the current PVP slot. The
 * constructor reads the home player's available mechs and resizes the table to one child per
 * hangar. It then wraps each child in a Slot subclass: the mech already in the current slot gets
 * Remove, mechs in other slots get SelectedRig, other mechs get Rig, and leftover children get
 * EmptySlot. The Slot base constructor sets up every child sprite by reading virtual members that
 * the subclasses override. Clicks are reported to UIDispatcher.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Platform;
using settings;
using units;
using UI;
using utils;

namespace world.ui.mechbay
{
	internal class PVPAvailableRigs
	{
		private List<Mech> m_availableMechs;
		private List<Slot> m_slots;
		
		public PVPAvailableRigs(Transform thumbnail, PVPSlotGroup selectedMechs)
		{
			Player player = Player.getPlayer( UserSerialization.ELocation.Home );
			Mech selected = selectedMechs.getCurrent();
			
			List<Mech> mechs = player.getAvailableMechs(true, true);
			m_availableMechs = new List<Mech>();
			foreach (Mech mech in mechs) {
				m_availableMechs.Add(mech);
			}
			
			int mechCount = m_availableMechs.Count;
			// With no available mechs the table is left untouched and m_slots stays null.
			if (mechCount > 0) {
				int count = Settings.Hangars.Length;
				
				Transform grid = UnityUtils.getTransform(thumbnail.gameObject, "Grid");
				UITable table = grid.GetComponent<UITable>();
				
				// Copies the first child until there is one child per hangar; for example, 6
				// hangars and 4 children gives two copies.
				while (table.transform.childCount < count) {
					UnityUtils.copy(table.transform.GetChild(0).gameObject);
				}
				// Trims surplus children from the end, so children below index count keep their
				// positions.
				for (int i = table.transform.childCount; i > count; i--) {
					UnityEngine.Object.DestroyImmediate(table.transform.GetChild(table.transform.childCount - 1).gameObject);
				}

				m_slots = new List<Slot>();
				int j = 0;
				int m = 0;
				// Mechs fill children in list order, and m counts up with j, so child 2 is named
				// RigSlot2.
				while (j < mechCount) {
					GameObject o = table.transform.GetChild(j).gameObject;
					o.name = "RigSlot" + m;
					
					++m;
					
					Mech mech = m_availableMechs[j++];
					// Ids are compared, not references, so a reloaded Mech object still matches.
					if (selected != null && mech.Id == selected.Id) {
						m_slots.Add(new Remove(o, mech));
					} else {
						if (selectedMechs.isSelected(mech)) {
							m_slots.Add(new SelectedRig(o, mech));
						} else {
							m_slots.Add(new Rig(o, mech));
						}
					}
				}
				// Remaining children become empty slots; for example, 6 hangars and 4 mechs leaves
				// children 4 and 5 empty.
				while (j < count) {
					GameObject o = table.transform.GetChild(j).gameObject;
					m_slots.Add(new EmptySlot(o));
					++j;
				}
				
				// Asks the NGUI table to lay out its children again after they were added and
				// removed.
				table.repositionNow = true;
			}
		}
		
		/// <summary>
		/// The base constructor calls the virtual members before any subclass constructor body
		/// runs, so overrides must use the mech argument, not subclass fields.
		/// </summary>
		private class Slot
		{
			public Slot(GameObject slot, Mech mech)
			{
				Transform sprite = UnityUtils.getTransform(slot, "Sprite Mech");
				Texture icon = getIcon(mech);
				if ( icon == null ) {
					sprite.gameObject.SetActive(false);
				} else {
					UITexture tex = sprite.GetComponent<UITexture>();
					sprite.gameObject.SetActive(true);
					tex.mainTexture = icon;
				}
				
				Transform show = UnityUtils.getTransform(slot, "Remove");
				show.gameObject.SetActive(ShowRemove);
				
				bool battle = ShowStats;
				sprite = UnityUtils.getTransform(slot, "Progress Bar");
				// The health bar appears only when power cells are off and the subclass shows
				// stats.
				sprite.gameObject.SetActive(!ClientSettings.POWER_CELLS && battle);
				sprite = UnityUtils.getTransform(slot, "Label Level");
				sprite.gameObject.SetActive(battle);
				
				sprite = UnityUtils.getTransform(slot, "Selected");
				sprite.gameObject.SetActive(Selected);
				
				sprite = UnityUtils.getTransform(slot, "Disabled");
				sprite.gameObject.SetActive(getDisabled(mech));

				UIButton button = slot.GetComponent<UIButton>();
				button.enabled = ButtonEnabled;
				
				NGUIUtils.setClick(slot, onClicked);
			}
			
			protected virtual Texture getIcon(Mech mech)
			{
				return null;
			}
			
			protected virtual bool getDisabled(Mech mech)
			{
				return false;	
			}
			
			protected virtual bool ShowStats
			{
				get { return false; }
			}
			
			protected virtual bool Selected
			{
				get { return false; }
			}
			
			protected virtual bool ShowRemove
			{
				get { return false; }
			}
			
			protected virtual bool ButtonEnabled
			{
				get { return true; }
			}
			
			protected virtual void onClicked()
			{
			}
		}
		
		private class EmptySlot : Slot
		{
			/// <summary>
			/// Passes a null mech; the overrides reached from the base constructor never
			/// dereference it.
			/// </summary>
			public EmptySlot(GameObject slot) : base(slot, null)
			{
			}
			
			protected override Texture getIcon(Mech mech)
			{
				return null;
			}
			
			protected override bool ButtonEnabled
			{
				get { return false; }
			}
		}

		private class Rig : Slot
		{
			private Mech m_mech;
			
			public Rig(GameObject slot, Mech mech) : base(slot, mech)
			{
				m_mech = mech;
		
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				
				Transform health = UnityUtils.getTransform(slot, "Progress Bar");
				// With power cells on, the bar is left as the base constructor set it, which is
				// hidden.
				if (ClientSettings.POWER_CELLS) {
				} else {
					UISlider slider = health.GetComponent<UISlider>();
					slider.value = player.MechData.getHealthPercent(mech.Id);
				}
				
				int level = UpgradeMatrix.getLevel(mech.Template.Id);
				NGUIUtils.setLabel(slot, "Label Level", level.ToString());
			}
			
			protected override Texture getIcon(Mech mech)
			{
				return mech.getPortrait();
			}
			
			/// <summary>
			/// A rig is greyed out when it has no active power cell, or when its health is zero if
			/// power cells are off.
			/// </summary>
			protected override bool getDisabled(Mech mech)
			{
				Player player = Player.getPlayer( UserSerialization.ELocation.Home );
				
				if (ClientSettings.POWER_CELLS) {
					return player.MechData.numActivePowerCells(mech.Id, true) == 0;
				} else {
					return player.MechData.getHealthPercent(mech.Id) == 0;
				}
			}
			
			protected override bool ShowStats
			{
				get { return true; }
			}
			
			protected override void onClicked()
			{
				UIDispatcher.Instance.OnAvailableMechClicked(m_mech);
			}
		}
		
		/// <summary>
		/// The rig already in the current slot: it shows the Remove overlay, and clicking it
		/// reports null so the slot is cleared.
		/// </summary>
		private class Remove : Rig
		{
			public Remove(GameObject slot, Mech mech) : base(slot, mech)
			{
			}
			
			protected override void onClicked()
			{
				UIDispatcher.Instance.OnAvailableMechClicked(null);
			}
			
			protected override bool ShowRemove
			{
				get { return true; }
			}
		}
		
		/// <summary>
		/// A rig already placed in another slot: it is marked selected and its button and click are
		/// both turned off.
		/// </summary>
		private class SelectedRig : Rig
		{
			public SelectedRig(GameObject slot, Mech mech) : base(slot, mech)
			{
			}
			
			protected override bool Selected
			{
				get { return true; }
			}
			
			protected override void onClicked()
			{
			}
			
			protected override bool ButtonEnabled
			{
				get { return false; }
			}
		}
	}
}
