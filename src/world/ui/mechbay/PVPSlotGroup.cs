using System.Collections.Generic;

using UnityEngine;


namespace world.ui.mechbay {

	/// <summary>
	/// A group of PVP slots.  May only contain a certain # based on unlocking.  There can be 2 types of slots,
	/// assignment types (BT or reinforcement) and main slots.  At the beginning of each assignment type is a
	/// main slot.
	/// </summary>
	public class PVPSlotGroup {
		private List<PVPSlot> m_slots;
		private int m_maxSlots;
		private int m_currentSlot;
		private float m_updateTimeout;

		public PVPSlotGroup(GameObject screen, PVPBay bay, string group) {
			GameObject slots = utils.UnityUtils.getTransform(screen, group).gameObject;
			UITable slotsTable = slots.GetComponentInChildren<UITable>();

			int maxSlots = 6;

			m_slots = new List<PVPSlot>(slotsTable.transform.childCount);
			// A negative unlock count makes this zero or less, so every slot is locked.
			m_maxSlots = Mathf.Min(maxSlots, numSlotsUnlocked());

			int i;
			for(i = 0; i < m_maxSlots; ++i) {
				Transform s = slotsTable.transform.GetChild(i);
				PVPSlot slot = createSlot(s.gameObject, bay, this, i);
				m_slots.Add(slot);
				slot.Available.SetActive(true);
			}
			m_currentSlot = 0;
			// Slots from m_maxSlots up to the fixed six are shown as locked. For example, with 4
			// unlocked, slots 0-3 are playable and 4-5 are locked. GetChild requires the table to
			// have at least six children.
			for(; i < maxSlots; ++i) {
				Transform s = slotsTable.transform.GetChild(i);
				m_slots.Add(new LockedPVPSlot(s.gameObject, bay, this, i));
			}
			// Any table children past the sixth are hidden and never get a slot object.
			for(; i < slotsTable.transform.childCount; ++i) {
				Transform s = slotsTable.transform.GetChild(i);
				s.gameObject.SetActive(false);
			}
		}

		protected virtual PVPSlot createSlot(GameObject parent, PVPBay bay, PVPSlotGroup slotGroup, int index) {
			return new PVPSlot(parent, bay, slotGroup, index);
		}

		public void dispose() {
			foreach(PVPSlot s in m_slots) {
				s.dispose();
			}
			// After this, m_slots is null and any other call on the group will throw.
			m_slots.Clear();
			m_slots = null;
		}

		public int MaxSlots {
			get {
				return m_maxSlots;
			}
		}

		/// <summary>
		/// Order matters. The grid mech's own slot is tried first, then the first empty slot, and
		/// only then is the current slot re-checked. The grid slot must hold a mech, because its Id
		/// is read.
		/// </summary>
		public void slotUpdated(PVPBay bay) {
			Mech m = bay.MechBay.MechGrid.currentMechGridSlot().Mech;
			if(!setCurrentToMech(m)) {
				if(!setCurrentToNextUnassigned()) {
					check(m_slots[m_currentSlot]);//we are full
				}
			}
		}

		public bool isSelected(Mech mech) {
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && s.Mech.Id == mech.Id) {
					return true;
				}
			}
			return false;
		}

		public bool anySelectedForCombat() {
			foreach(PVPSlot s in m_slots) {
				if(!s.Reinforcement && s.Mech != null) {
					return true;
				}
			}
			return false;
		}

		public bool allSelected() {
			foreach(PVPSlot s in m_slots) {
				// Locked slots don't count. With every slot locked, this returns true.
				if(!(s is LockedPVPSlot)) {
					if(s.Mech == null) {
						return false;
					}
				}
			}
			return true;
		}

		public int numSelected() {
			int num = 0;
			foreach(PVPSlot s in m_slots) {
				if(!(s is LockedPVPSlot)) {
					if(s.Mech != null) {
						++num;
					}
				}
			}
			return num;
		}

		public Mech getCurrent() {
			return m_slots[m_currentSlot].Mech;
		}

		public void addToCurrent(PVPBay bay, Mech mech) {
			m_slots[m_currentSlot].Mech = mech;
			m_slots[m_currentSlot].updateState(false);
			saveClientOrder();
			check(m_slots[m_currentSlot]);
		}

		public void remove(PVPBay bay, string mechId) {
			// getIndex returns -1 for an unassigned id, which would make the indexing throw. The
			// mech must already be in a slot.
			m_currentSlot = getIndex(mechId);
			m_slots[m_currentSlot].Mech = null;
			m_slots[m_currentSlot].updateState(true);
			check(m_slots[m_currentSlot]);

			saveClientOrder();
		}

		private int getIndex(string mechId) {
			int index = 0;
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && s.Mech.Id == mechId) {
					return index;
				}
				++index;
			}
			return -1;
		}

		public void addToCombat() {
			// These are parallel lists. ReinforcementState[k] belongs to Mechs[k].
			combat.CombatState.Mechs = new List<Mech>();
			combat.CombatState.ReinforcementState = new List<bool>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null) {
					combat.CombatState.Mechs.Add(s.Mech);
					combat.CombatState.ReinforcementState.Add(s.Reinforcement);
				}
			}
		}
		/// <summary>
		/// Nulls keep each id at its slot position, including locked slots. The list length always
		/// equals the slot count.
		/// </summary>
		public List<string> getOrder() {
			List<string> order = new List<string>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null) {
					order.Add(s.Mech.Id);
				} else {
					order.Add(null);
				}
			}
			return order;
		}

		/// <summary>
		/// Saves the current team order to the player's objects.
		/// </summary>
		public virtual void saveClientOrder() {
			List<object> btTeam = new List<object>();
			List<object> saTeam = new List<object>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null) {
					if(s.Reinforcement) {
						// Each id is saved once per team. Empty slots are skipped, so the saved
						// order closes gaps.
						if(!saTeam.Contains(s.Mech.Id)) {
							saTeam.Add(s.Mech.Id);
						}
					} else {
						if(!btTeam.Contains(s.Mech.Id)) {
							btTeam.Add(s.Mech.Id);
						}
					}
				}
			}
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.MechData.setOrder(btTeam, false);
			player.MechData.setOrder(saTeam, true);
		}

		/// <summary>
		/// Gets the total value representing the number of power cells the player needs to make the teams
		/// repaired properly.  For any given rig without an active power cell, we remove one of the
		/// power cells currently in inventory.  
		/// </summary>
		/// <returns>Number of power cells still needed, at least 1</returns>
		public int numPowerCellsNeededForCombat() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int num = 0;
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && player.MechData.numActivePowerCells(s.Mech.Id, true) == 0) {
					++num;
				}
			}
			int inv = player.inventoryCount("powerCell");
			// With 3 rigs lacking cells and 1 in inventory, this gives 2. With 2 lacking and 5 in
			// inventory, it gives -3, which is raised to 1. A result of 1 therefore can't tell
			// "one needed" from "none needed"; haveRigsWithoutPowerCells answers the second
			// question.
			num -= inv;
			num = Mathf.Max(num, 1);//at least one (this value is used to determine whether to display tent and go to shop)
			return num;
		}

		/// <summary>
		/// Determines if the player does not have enough power cells for his rigs
		/// </summary>
		/// <returns>True if the player has fewer power cells than rigs without power cells.</returns>
		public bool haveRigsWithoutPowerCells() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			int num = 0;
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && player.MechData.numActivePowerCells(s.Mech.Id, true) == 0) {
					++num;
				}
			}

			if(num > 0) {
				int inv = player.inventoryCount("powerCell");
				if(inv < num) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines if any rigs are dead or being repaired.
		/// </summary>
		public bool haveDeadOrRepairingRigs() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null) {
					// A damage percent of exactly 1 means fully destroyed.
					if(player.MechData.getDamagePercent(s.Mech.Id) == 1f || player.isBeingRepaired(s.Mech.Id)) {
						return true;//doesn't matter whether we will auto complete, can't battle the rigs.
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the repair cost for the group
		/// </summary>
		/// <returns>Cost for all rigs</returns>
		public int[] getRepairCost() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<Mech> mechs = new List<Mech>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null) {
					// Both destroyed and repairing rigs are costed here. getDeadRigs excludes
					// repairing ones, so it and getRepairingRigs never share an id.
					if(player.MechData.getDamagePercent(s.Mech.Id) == 1f || player.isBeingRepaired(s.Mech.Id)) {
						mechs.Add(s.Mech);
					}
				}
			}
			int pctRepaired = utils.CostUtils.getRepairCost(mechs, utils.Bits.createBits(0, 1, 2));
			return utils.CostUtils.createCosts(pctRepaired);
		}

		/// <summary>
		/// Gets the repair cost for the group of rigs that are auto repairing
		/// </summary>
		public int getCostForRepairing() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<Mech> mechs = new List<Mech>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && player.isBeingRepaired(s.Mech.Id)) {
					mechs.Add(s.Mech);
				}
			}
			return utils.CostUtils.getRepairCost(mechs, utils.Bits.createBits(0, 1, 2));
		}

		public List<string> getRepairingRigs() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<string> repairingRigs = new List<string>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && player.isBeingRepaired(s.Mech.Id)) {
					repairingRigs.Add(s.Mech.Id);
				}
			}
			return repairingRigs;
		}

		/// <summary>
		/// Gets the rigs in this group that are completely destroyed
		/// and need complete repair.
		/// </summary>
		/// <returns>List of rig ids</returns>
		public List<string> getDeadRigs() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			List<string> deadRigs = new List<string>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && player.MechData.getDamagePercent(s.Mech.Id) == 1f && !player.isBeingRepaired(s.Mech.Id)) {
					deadRigs.Add(s.Mech.Id);
				}
			}
			return deadRigs;
		}

		public List<string> getSelectedRigs() {
			List<string> selectedRigs = new List<string>();
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null) {
					selectedRigs.Add(s.Mech.Id);	
				}
			}
			return selectedRigs;
		}

		/// <summary>
		/// Unlike setCurrentTo, this neither re-syncs the checks nor validates the index.
		/// </summary>
		public void setTo(int index) {
			m_currentSlot = index;
		}

		public bool freeSlotForSelection() {
			// True needs both a free slot and an available mech that isn't already placed.
			int num = numFreeSlots();
			if(num > 0) {
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				List<Mech> mechs = player.getAvailableMechs(true, true);
				foreach(Mech m in mechs) {
					if(getIndex(m.Id) < 0) {
						return true;
					}
				}
			}
			return false;
		}

		private int numFreeSlots() {
			int num = 0;
			foreach(PVPSlot s in m_slots) {
				if(s.available()) {
					++num;
				}
			}
			return num;
		}

		/// <summary>
		/// Goes through the slots and finds the first available one to set the current spot to.
		/// </summary>
		/// <returns>True if an available slot was found.</returns>
		public bool setToFirstEmpty() {
			int index = 0;
			foreach(PVPSlot s in m_slots) {
				if(s.available()) {
					check(s);
					m_currentSlot = index;
					return true;
				}
				++index;
			}
			return false;
		}
		public int getCurrentIndex() {
			return m_currentSlot;
		}

		public bool isReinforcement(string mechId) {
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && s.Mech.Id == mechId) {
					return s.Reinforcement;
				}
			}
			return false;
		}

		public void setCurrentTo(int index) {
			check(m_slots[index]);
			m_currentSlot = index;
		}

		private bool setCurrentToMech(Mech mech) {
			int index = 0;
			foreach(PVPSlot s in m_slots) {
				if(s.Mech != null && s.Mech.Id == mech.Id) {
					check(s);
					m_currentSlot = index;
					return true;
				}
				++index;
			}
			return false;
		}

		private bool setCurrentToNextUnassigned() {
			int index = 0;
			foreach(PVPSlot s in m_slots) {
				if(s.Mech == null) {
					m_currentSlot = index;
					check(s);
					return true;
				}
				++index;
				// Stops before locked slots, so an empty locked slot is never made current.
				if(index >= m_maxSlots) {
					break;
				}
			}
			return false;
		}

		/// <summary>
		/// Only slot 0 or slot 3 is ever shown checked, as the main slot of its assignment group.
		/// For example, passing slot 4 checks slot 3 and makes 4 current. A slot not in the list
		/// gives IndexOf -1, which maps to group 0 and leaves the current index unchanged.
		/// </summary>
		public void check(PVPSlot s) {
			int index = m_slots.IndexOf(s);
			if(index < 3) {//index in first assignment slots
				index = 0;
			} else {//index in second assignment slots
				index = 3;
			}
			int i = 0;//sync the checks of the others
			foreach(PVPSlot ss in m_slots) {
				bool status = (i == index);
				ss.check(status);
				if(ss == s) {
					m_currentSlot = i;
				}
				++i;
			}
		}

		private int numSlotsUnlocked() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			return player.MechData.getMechSlots();
		}

		public void update(float time) {
			m_updateTimeout -= time;
			// m_updateTimeout starts at 0, so the first call refreshes at once. After that, health
			// refreshes at most every 1.5 seconds.
			if(m_updateTimeout <= 0f) {
				m_updateTimeout = 1.5f;
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				foreach(PVPSlot slot in m_slots) {
					slot.updateHealth(player);
				}
			}
		}
	}
}
