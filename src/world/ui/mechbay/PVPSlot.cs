/*
 * Runs one slot of a PVP team, wrapping a UI object whose Focused, Selected and Locked children
 * show the slot's state. The constructor caches those children and marks index 3 and above as
 * reinforcement. It sets up the health slider unless power cells are on, hides all three states,
 * and registers the click and upgrade listeners. dispose has to be called to remove those
 * listeners. updateState shows either the Selected view, with level and portrait, or the Focused
 * view, then refreshes health.
 */
using utils;
using UnityEngine;
using settings;
using UI;

namespace world.ui.mechbay
{
	public class PVPSlot
	{
		public PVPBay Bay;
		public GameObject Parent;
		public GameObject Available;
		public GameObject Selected;
		public GameObject Locked;
		public Mech Mech;
		public bool Reinforcement = false;

		protected UISlider m_slider;
		private int m_index;
		
		public PVPSlot(GameObject parent, PVPBay bay, PVPSlotGroup slotGroup, int index)
		{
			this.Bay = bay;
			
			Parent = parent;
			// Indexes 0 to 2 are main slots; index 4, for example, is a reinforcement.
			Reinforcement = index >= 3;
			
			Available = UnityUtils.getTransform(parent, "Focused").gameObject;
			Selected = UnityUtils.getTransform(parent, "Selected").gameObject;
			Locked = UnityUtils.getTransform(parent, "Locked").gameObject;
			
			m_index = index;

			Transform progressBar = UnityUtils.getTransform(parent, "Progress Bar");
			// With power cells on, m_slider stays null; updateHealth returns before touching it.
			if (ClientSettings.POWER_CELLS) {
				progressBar.gameObject.SetActive(false);
			} else {
				setupHealthBar(progressBar);
			}
			
			
			Available.SetActive(false);
			Selected.SetActive(false);
			Locked.SetActive(false);
			NGUIUtils.setClick(parent, onClicked);
			
			// The dispatcher keeps this slot referenced until dispose removes the handler.
			UIDispatcher.Instance.OnMechUpgradeComplete += onMechUpgradeComplete;
		}

		private void updateLevel()
		{
			// Needs a non-null Mech; both callers check this first.
			int level = UpgradeMatrix.getLevel(Mech.Template.Id);
			NGUIUtils.setLabel(Selected, "Label Level", level.ToString());
		}
		
		public virtual void updateHealth(Player player)
		{
			if (ClientSettings.POWER_CELLS) {
				return;
			}
			if (Mech == null) {
				if (m_slider.gameObject.activeSelf) {
					m_slider.gameObject.SetActive(false);
				}
			} else {
				if (!m_slider.gameObject.activeSelf) {
					m_slider.gameObject.SetActive(true);
				}
				m_slider.value = player.MechData.getHealthPercent(Mech.Id);
			}
		}

		protected virtual void setupHealthBar(Transform progressBar)
		{
			progressBar.gameObject.SetActive(true);
			m_slider = progressBar.gameObject.GetComponent<UISlider>();
		}
		
		public void updateState(bool focus)
		{
			if (Mech != null) {
				Available.SetActive(false);
				Selected.SetActive(true);
				Locked.SetActive(false);
				updateLevel();
				setSelectedIcon(Mech.getPortrait());
			} else {
				Available.SetActive(true);
				Selected.SetActive(false);
				Locked.SetActive(false);
			}
			updateHealth( Player.getPlayer( UserSerialization.ELocation.Home ) );
		}
		
		public void check(bool val)
		{
			Transform check = UnityUtils.getTransform(Parent, "Sprite Highlight");
			check.gameObject.SetActive(val);
		}
		
		public virtual bool available()
		{
			return Mech == null;
		}
		
		public void dispose()
		{
			// Afterwards every reference field is null, so the slot must not be updated again.
			NGUIUtils.setClick(Parent, onClicked, false);
			UIDispatcher.Instance.OnMechUpgradeComplete -= onMechUpgradeComplete;
			setSelectedIcon(null);
			
			Bay = null;
			Parent = null;
			Available = null;
			Selected = null;
			Locked = null;
			Mech = null;
			m_slider = null;
		}
		
		protected virtual void onClicked()
		{
			// Slots 0 to 2 center the grid on 1 and report group 0; later slots center on 4 and
			// report group 3.
			if (m_index < 3) {
				Bay.MechBay.MechGrid.centerOn(1, false, 2f);
				UIDispatcher.Instance.OnMechGroupClicked(0);
			} else {
				Bay.MechBay.MechGrid.centerOn(4, false, 2f);
				UIDispatcher.Instance.OnMechGroupClicked(3);
			}
		}
		
		private void setSelectedIcon(Texture texture)
		{
			GameObject spriteMech = UnityUtils.getTransform(Selected, "Sprite Mech").gameObject;
			UITexture uiTexture = spriteMech.GetComponent<UITexture>();
			uiTexture.mainTexture = texture;
		}

		/// <summary>
		/// Replaces Mech with the player's reloaded copy when the upgraded id matches, so the level
		/// label reads fresh data.
		/// </summary>
		private void onMechUpgradeComplete(object data)
		{
			if (Mech != null) {
				Mech upgradedMech = data as Mech;
				if (upgradedMech.Id == Mech.Id) {
					Player player = Player.getPlayer( UserSerialization.ELocation.Home );
					Mech = player.MechData.getMech(upgradedMech.Id);
					updateLevel();
				}
			}
		}
	}
	
	/// <summary>
	/// A slot beyond the unlocked count. The base constructor runs first and calls the
	/// setupHealthBar override, which leaves m_slider null. The constructor then shows only Locked
	/// and turns off the button, highlight and number label.
	/// </summary>
	internal class LockedPVPSlot : PVPSlot
	{
		public LockedPVPSlot(GameObject parent, PVPBay bay, PVPSlotGroup slotGroup, int index) : base(parent, bay, slotGroup, index)
		{
			Available.SetActive(false);
			Selected.SetActive(false);
			Locked.SetActive(true);
			
			UIButton button = parent.GetComponent<UIButton>();
			button.enabled = false;
			
			GameObject highlight = UnityUtils.getTransform(parent, "Sprite Highlight").gameObject;
			highlight.SetActive(false);
			
			GameObject label = UnityUtils.getTransform(parent, "Label Slot Number").gameObject;
			label.SetActive(false);
		}
		
		public override bool available()
		{
			return false;
		}
		
		protected override void onClicked()
		{
		}

		public override void updateHealth(Player player)
		{
		}

		/// <summary>
		/// Called from the base constructor, before this class's constructor body runs.
		/// </summary>
		protected override void setupHealthBar(Transform progressBar)
		{
			progressBar.gameObject.SetActive(false);
		}
	}
}
