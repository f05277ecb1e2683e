using System.Collections.Generic;
using settings;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	/// <summary>
	/// The row of hangar cards: one per mech, then the owned hangar slots left empty, then the next
	/// hangar to buy. The row scrolls so that one card stands in the middle; that card is the
	/// current slot. update reports when the current slot changes, so the bay can follow it.
	/// </summary>
	public class MechGrid
	{
		public const float SLOT_SPACING = 512f;
		public const float CENTER_TIME = 0.5f;
		private const string SLOT_TEMPLATE = "UI/Combat/HangarSlot";

		protected GameObject m_parent;
		protected Transform m_grid;
		protected List<GridSlot> m_slots;

		private int m_reported = -1;
		private float m_position = 0f;
		private float m_from = 0f;
		private float m_to = 0f;
		private float m_time = 0f;
		private float m_duration = 0f;

		public MechGrid(GameObject parent)
		{
			m_parent = parent;
			m_grid = UnityUtils.getTransform(parent, "Grid");
			m_slots = new List<GridSlot>();
			build();
			m_reported = currentSlotIndex();
			setPosition(0f);
		}

		/// <summary>
		/// Mechs in the player's sort order, then the empty owned slots, then the hangar to buy.
		/// </summary>
		protected virtual void build()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<Mech> mechs = player.getAvailableMechs(true, true);
			Mech.sort(mechs, true, false);
			foreach (Mech mech in mechs)
			{
				addSlot(createSlot(mech), mech);
			}

			int owned = player.MechData.getMechSlots();
			for (int i = mechs.Count; i < owned; i++)
			{
				addSlot(new EmptySlot(), null);
			}

			if (Settings.getCurrentHangar() != null)
			{
				addSlot(new HangarSlot(), null);
			}
		}

		/// <summary>
		/// The kind of card that shows the mech's state: without power or health it cannot fight,
		/// a repair in progress or damage show their own cards.
		/// </summary>
		protected virtual MechGridSlot createSlot(Mech mech)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (ClientSettings.POWER_CELLS)
			{
				if (player.MechData.numActivePowerCells(mech.Id, true) == 0)
				{
					return new WidescreenInactiveSlot();
				}
				return new MechGridSlot();
			}

			if (player.isBeingRepaired(mech.Id))
			{
				return new RepairingSlot();
			}

			float health = player.MechHealthPercentage(mech);
			if (health <= 0f)
			{
				return new InactiveSlot();
			}
			if (health < 1f)
			{
				return new DamagedSlot();
			}
			return new MechGridSlot();
		}

		protected void addSlot(GridSlot slot, Mech mech)
		{
			int index = m_slots.Count;
			m_slots.Add(null);
			setSlot(index, slot, mech);
		}

		/// <summary>
		/// Puts a new card at index, in place of the slot there (whose card goes with it).
		/// </summary>
		protected void setSlot(int index, GridSlot slot, Mech mech)
		{
			GridSlot old = m_slots[index];
			if (old != null)
			{
				disposeSlot(old);
			}

			slot.Slot = NGUITools.AddChild(m_grid.gameObject, TemplateCache.getTemplate(SLOT_TEMPLATE));
			slot.Slot.transform.localPosition = new Vector3(index * SLOT_SPACING, 0f, 0f);
			MechGridSlot mechSlot = slot as MechGridSlot;
			if (mechSlot != null)
			{
				mechSlot.Mech = mech;
			}
			m_slots[index] = slot;
			slot.init(index);
		}

		/// <summary>
		/// The new slot takes over the old one's card and model, as when a mech's state changes.
		/// </summary>
		protected void swapSlot(int index, MechGridSlot slot, Mech mech)
		{
			GridSlot old = m_slots[index];
			slot.copy(old);
			slot.Mech = mech;
			old.dispose(slot);
			m_slots[index] = slot;
			slot.init(index);
		}

		private void disposeSlot(GridSlot slot)
		{
			MechGridSlot mechSlot = slot as MechGridSlot;
			if (mechSlot != null)
			{
				mechSlot.removed();
			}
			GameObject card = slot.Slot;
			slot.dispose(null);
			if (card != null)
			{
				Object.Destroy(card);
			}
		}

		public void dispose()
		{
			foreach (GridSlot slot in m_slots)
			{
				disposeSlot(slot);
			}
			m_slots.Clear();
		}

		/// <summary>
		/// Moves the row toward the slot it is centring on and updates every slot. Returns true when
		/// the slot in the middle has changed since the last call.
		/// </summary>
		public bool update(float time)
		{
			if (m_position != m_to)
			{
				m_time += time;
				float t = (m_duration > 0f) ? Mathf.Clamp01(m_time / m_duration) : 1f;
				setPosition(t < 1f ? Mathf.Lerp(m_from, m_to, t) : m_to);
			}

			// A slot can replace itself in its update, so the list is copied first.
			foreach (GridSlot slot in m_slots.ToArray())
			{
				slot.update(this, time);
			}

			int index = currentSlotIndex();
			if (index != m_reported)
			{
				m_reported = index;
				UI.UIDispatcher.mechSelected(this);
				return true;
			}
			return false;
		}

		private void setPosition(float position)
		{
			m_position = position;
			if (m_grid != null)
			{
				Vector3 pos = m_grid.localPosition;
				pos.x = -m_position;
				m_grid.localPosition = pos;
			}
		}

		/// <summary>
		/// immediate snaps the row there; otherwise it slides over time seconds.
		/// </summary>
		public virtual void centerOn(int index, bool immediate, float time)
		{
			if (m_slots.Count == 0)
			{
				return;
			}
			index = Mathf.Clamp(index, 0, m_slots.Count - 1);
			m_from = m_position;
			m_to = index * SLOT_SPACING;
			m_time = 0f;
			m_duration = immediate ? 0f : time;
			if (immediate)
			{
				setPosition(m_to);
			}
		}

		public void centerOn(Mech mech, bool immediate)
		{
			int index = slotIndex(mech.Id);
			if (index >= 0)
			{
				centerOn(index, immediate, CENTER_TIME);
			}
		}

		public int numSlots()
		{
			return m_slots.Count;
		}

		/// <summary>
		/// The slot nearest the middle of the view.
		/// </summary>
		public int currentSlotIndex()
		{
			if (m_slots.Count == 0)
			{
				return -1;
			}
			int index = Mathf.RoundToInt(m_position / SLOT_SPACING);
			return Mathf.Clamp(index, 0, m_slots.Count - 1);
		}

		public GridSlot currentSlot()
		{
			int index = currentSlotIndex();
			return index < 0 ? null : m_slots[index];
		}

		public MechGridSlot currentMechGridSlot()
		{
			return currentSlot() as MechGridSlot;
		}

		/// <summary>
		/// The mech shown at index, or null for a slot without one.
		/// </summary>
		public Mech getAt(int index)
		{
			if (index < 0 || index >= m_slots.Count)
			{
				return null;
			}
			MechGridSlot slot = m_slots[index] as MechGridSlot;
			return slot == null ? null : slot.Mech;
		}

		public GridSlot getSlot(Mech mech)
		{
			return mech == null ? null : getSlot(mech.Id);
		}

		public GridSlot getSlot(string id)
		{
			int index = slotIndex(id);
			return index < 0 ? null : m_slots[index];
		}

		public virtual int slotIndex(string id)
		{
			for (int i = 0; i < m_slots.Count; i++)
			{
				MechGridSlot slot = m_slots[i] as MechGridSlot;
				if (slot != null && slot.Mech != null && slot.hasMech(id))
				{
					return i;
				}
			}
			return -1;
		}

		public MechGridSlot getSlotOfType(MechTemplate template)
		{
			foreach (GridSlot slot in m_slots)
			{
				MechGridSlot mechSlot = slot as MechGridSlot;
				if (mechSlot != null && mechSlot.Mech != null && mechSlot.Mech.Template.Id == template.Id)
				{
					return mechSlot;
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds the mech's slot as the kind its state now calls for; the card and the model are
		/// kept. A slot of the right kind only takes the new mech data.
		/// </summary>
		public void updateSlot(Mech mech)
		{
			if (mech == null)
			{
				return;
			}
			int index = slotIndex(mech.Id);
			if (index < 0)
			{
				return;
			}
			MechGridSlot slot = createSlot(mech);
			if (slot.GetType() != m_slots[index].GetType())
			{
				swapSlot(index, slot, mech);
			}
			else
			{
				(m_slots[index] as MechGridSlot).Mech = mech;
			}
		}

		public void updateAllSlots()
		{
			foreach (GridSlot slot in m_slots.ToArray())
			{
				MechGridSlot mechSlot = slot as MechGridSlot;
				if (mechSlot != null && mechSlot.Mech != null)
				{
					updateSlot(mechSlot.Mech);
				}
			}
		}

		/// <summary>
		/// The loadout screen shows every mech as a plain card, whatever its state.
		/// </summary>
		public void setAllSlotsToLoadout()
		{
			for (int i = 0; i < m_slots.Count; i++)
			{
				MechGridSlot mechSlot = m_slots[i] as MechGridSlot;
				if (mechSlot != null && mechSlot.Mech != null && mechSlot.GetType() != typeof(MechGridSlot))
				{
					swapSlot(i, new MechGridSlot(), mechSlot.Mech);
				}
			}
		}

		/// <summary>
		/// After a loadout change the mech's model is refitted and the new parts flash.
		/// </summary>
		public void updateMech(Mech mech)
		{
			MechGridSlot slot = getSlot(mech) as MechGridSlot;
			if (slot != null)
			{
				slot.Mech = mech;
				slot.updateComponents(true);
			}
		}

		/// <summary>
		/// Builds the grid again so that mechs bought since it was made get their cards.
		/// </summary>
		public void addMissingMechs()
		{
			int current = currentSlotIndex();
			dispose();
			build();
			centerOn(current, true, 0f);
		}

		public void highlight(int index)
		{
			for (int i = 0; i < m_slots.Count; i++)
			{
				m_slots[i].highlight(i == index);
			}
		}

		public void hideAllMechs()
		{
			foreach (GridSlot slot in m_slots)
			{
				MechGridSlot mechSlot = slot as MechGridSlot;
				if (mechSlot != null)
				{
					mechSlot.show(false);
				}
			}
		}

		public void showNonCurrentMechs(bool show)
		{
			GridSlot current = currentSlot();
			foreach (GridSlot slot in m_slots)
			{
				MechGridSlot mechSlot = slot as MechGridSlot;
				if (mechSlot != null)
				{
					mechSlot.show(show || slot == current);
				}
			}
		}

		/// <summary>
		/// Only the mechs whose ids are listed are shown.
		/// </summary>
		public void updateMechVisiblity(List<string> ids)
		{
			foreach (GridSlot slot in m_slots)
			{
				MechGridSlot mechSlot = slot as MechGridSlot;
				if (mechSlot != null && mechSlot.Mech != null)
				{
					mechSlot.show(ids.Contains(mechSlot.Mech.Id));
				}
			}
		}

		/// <summary>
		/// Empties position index of the line-up.
		/// </summary>
		public virtual void remove(int index)
		{
			if (index >= 0 && index < m_slots.Count)
			{
				setSlot(index, new EmptySlot(), null);
			}
		}

		/// <summary>
		/// Puts mech at position index of the line-up in place of old (null for an empty position).
		/// </summary>
		public virtual void replace(int index, Mech mech, Mech old)
		{
			if (index >= 0 && index < m_slots.Count)
			{
				setSlot(index, createSlot(mech), mech);
			}
		}
	}
}
