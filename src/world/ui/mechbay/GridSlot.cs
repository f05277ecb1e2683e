using Engine;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// One card of the hangar grid. The grid sets Slot (the card object) before init, places it at
	/// its index and calls update each frame. The kinds derived from it decide what the card shows:
	/// a mech, an empty hangar slot or the next hangar slot to buy.
	/// </summary>
	public class GridSlot
	{
		public const string LAUNCH_PAD_NAME = "LaunchPad";
		private const string LAUNCH_PAD_TEMPLATE = "UI/Combat/LaunchPad";
		private const string SLOT_NAME = "Hangar Slot";

		public GameObject Slot = null;
		protected int m_slotIndex = 0;
		private bool m_current = false;

		/// <summary>
		/// Names the card after its index and numbers it; the number label stays hidden until the
		/// slot is highlighted.
		/// </summary>
		public virtual void init(int index)
		{
			m_slotIndex = index;
			Slot.SetActive(true);
			Slot.name = SLOT_NAME + index;
			NGUIUtils.setLabel(Slot, "Label Slot Number", (index + 1).ToString());
			highlight(false);
			setSelected(false);
			NGUIUtils.setClick(Slot, onSlotClicked, true);
		}

		/// <summary>
		/// Takes over the card of the slot it replaces, so the card is not built again.
		/// </summary>
		public virtual void copy(GridSlot other)
		{
			Slot = other.Slot;
			m_slotIndex = other.m_slotIndex;
		}

		/// <summary>
		/// newSlot is the slot that takes over the card, or null when the card goes with this slot.
		/// </summary>
		public virtual void dispose(GridSlot newSlot)
		{
			if (Slot != null)
			{
				NGUIUtils.setClick(Slot, onSlotClicked, false);
			}
			m_current = false;
		}

		public virtual bool hasMech(string id)
		{
			return false;
		}

		public virtual void highlight(bool active)
		{
			Transform num = UnityUtils.getTransform(Slot, "Label Slot Number");
			if (num != null)
			{
				num.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Marks the card centred in the grid. The mark follows the grid's current slot.
		/// </summary>
		public virtual void update(MechGrid grid, float time)
		{
			bool current = grid.currentSlot() == this;
			if (current != m_current)
			{
				setSelected(current);
			}
		}

		public virtual void updateComponents(bool flash)
		{
		}

		/// <summary>
		/// A slot without a mech has no power cells, so the caller animates its own icon.
		/// </summary>
		public virtual bool activatePowerCell()
		{
			return false;
		}

		/// <summary>
		/// A card tapped beside the middle one slides into the middle.
		/// </summary>
		protected virtual void onSlotClicked()
		{
			MechBayController.Instance.MechGrid.centerOn(m_slotIndex, false, MechGrid.CENTER_TIME);
		}

		private void setSelected(bool selected)
		{
			m_current = selected;
			Transform sel = UnityUtils.getTransform(Slot, "Selected");
			if (sel != null)
			{
				sel.gameObject.SetActive(selected);
			}
		}

		/// <summary>
		/// Brings the card back to the middle of its slot; in the deploy screen the cards stand in a
		/// row with no offset.
		/// </summary>
		protected void centerCard(int index)
		{
			Transform card = UnityUtils.getTransform(Slot, "Card");
			if (card != null)
			{
				Vector3 pos = card.localPosition;
				pos.x = 0f;
				card.localPosition = pos;
			}
		}

		/// <summary>
		/// The pad under the card, named LAUNCH_PAD_NAME so it is found again, and numbered like
		/// the slot.
		/// </summary>
		protected GameObject createLaunchPad(int index)
		{
			GameObject pad = NGUITools.AddChild(Slot, TemplateCache.getTemplate(LAUNCH_PAD_TEMPLATE));
			pad.name = LAUNCH_PAD_NAME;
			pad.transform.localPosition = Vector3.zero;
			pad.transform.localScale = Vector3.one;
			NGUIUtils.setLabel(pad, "Label Slot Number", (index + 1).ToString());
			return pad;
		}

		/// <summary>
		/// Ready lights the pad's green glow, empty its idle glow; both false turns the pad dark.
		/// </summary>
		protected void setPadGlows(GameObject pad, bool ready, bool empty)
		{
			UnityUtils.setActive(UnityUtils.getTransform(pad, "Glow Ready"), ready);
			UnityUtils.setActive(UnityUtils.getTransform(pad, "Glow Empty"), empty);
		}

		/// <summary>
		/// Cards fixed in place in the deploy screen must not drag the grid.
		/// </summary>
		protected void preventDrag()
		{
			UIDragScrollView drag = Slot.GetComponent<UIDragScrollView>();
			if (drag != null)
			{
				drag.enabled = false;
			}
		}

		protected void showLockedPopup()
		{
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "mechbay_slotLocked"), PopupLayer.EType.Ok);
			popup.Header = Localizer.lookup("notices", "mechbay_slotLockedHeader");
			popup.Icon = "ic_Locked";
			if (MechBayController.Instance != null)
			{
				popup.Target = MechBayController.Instance.gameObject;
				popup.AdditionalCameras.AddRange(MechBayController.Instance.additionalCameras());
			}
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}
	}
}
