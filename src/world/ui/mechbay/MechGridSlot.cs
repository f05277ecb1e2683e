/*
 * Shows one mech in the mech bay grid as a card: a 3D display mesh with its loadout and weapon,
 * plus name, level, power cells, repair drone and upgrade indicator. init builds the card,
 * subscribes to dispatcher events and, in combat, sets up a clickable launch pad. After that,
 * update counts down three half-second timers that refresh the repair time, the power cells and
 * the upgrade progress. copy and replacing hand the weapon, pad and display mesh between slots so
 * that only one slot disposes them. dispose clears animation state, unsubscribes from events and
 * releases the weapon.
 */
using Engine;
using settings;
using UI;
using UnityEngine;
using utils;

namespace world.ui.mechbay
{
	public class MechGridSlot : GridSlot
	{		
		private const string POWER_CELL_NAME_ACTIVE = "PowerCellActive";
		private const string POWER_CELL_NAME_CHARGING = "PowerCellCharging";
		private const string POWER_CELL_NAME_WAITING = "PowerCellWaiting";
		/// <summary>
		/// Column indexes into the second dimension of m_powerCells; POWER_CELL_INDEX_MAX is the
		/// number of columns.
		/// </summary>
		private const int POWER_CELL_INDEX_ACTIVE = 0;
		private const int POWER_CELL_INDEX_CHARGING = 1;
		private const int POWER_CELL_INDEX_WAITING = 2;
		private const int POWER_CELL_INDEX_MAX = 3;
		public GameObject DisplayObject = null;
		public Mech Mech = null;
		private System.Collections.Generic.Dictionary<string, ComponentTemplate> m_components;
		/// <summary>
		/// One row per power cell, holding that cell's active, charging and waiting icons. It is
		/// allocated in init only when ClientSettings.POWER_CELLS is set.
		/// </summary>
		private Transform[,] m_powerCells;
		private combat.Weapon m_weapon = null;
		private GameObject m_pad = null;
		/// <summary>
		/// The three timeouts count down by the time passed to update and reset to 0.5 when they
		/// run out. A repair timeout of 0 turns the repair label refresh off.
		/// </summary>
		private float m_repairTimeout = 0f;
		private float m_powerCellTimeout = 0f;
		private float m_upgradeTimeout = 0f;
		private int m_index = 0;

		/// <summary>
		/// Plays the activation effect on the current slot's highest charged cell. If the current
		/// slot holds no mech, it uses the first mech's slot instead. If the slot reports no cell,
		/// it plays the effect on the screen's Resources/PowerCells/Icon3D instead.
		/// </summary>
		public static void playPowerCellActivate()
		{
			if(combat.CombatState.shouldUsePowerCells())
			{
				GridSlot slot = MechBayController.Instance.MechGrid.currentSlot();
				if(slot is MechGridSlot == false || (slot as MechGridSlot).Mech == null)
				{
					//find the first mech in the grid
					Mech firstMech = MechBayController.Instance.MechGrid.getAt(0);
					if(firstMech != null)
					{
						slot = MechBayController.Instance.MechGrid.getSlot(firstMech.Id);
					}
				}
				// activatePowerCell is virtual, so a slot that is not a MechGridSlot uses the
				// GridSlot version.
				if(slot.activatePowerCell() == false)
				{
					Transform resources = UnityUtils.getTransform(MechBayController.Instance.Screen, "Resources");
					resources = UnityUtils.getTransform(resources.gameObject, "PowerCells");
					resources = UnityUtils.getTransform(resources.gameObject, "Icon3D");
					UnityUtils.activatePowerCell(resources);
				}
			}
		}

		/// <summary>
		/// Takes over the other slot's display mesh, mech, components, weapon and pad. It then
		/// clears the other slot's weapon and pad so that its later dispose, which only disposes a
		/// non-null weapon, leaves them alone.
		/// </summary>
		public override void copy(GridSlot other)
		{
			base.copy(other);
			if(other is MechGridSlot)
			{
				MechGridSlot mgs = other as MechGridSlot;
				DisplayObject = mgs.DisplayObject;
				setMech(mgs.Mech);
				m_components = mgs.m_components;
				m_weapon = mgs.m_weapon;
				m_pad = mgs.m_pad;
				mgs.m_weapon = null;
				mgs.m_pad = null;
			}
		}

		/// <summary>
		/// The pad glows as ready when a mech is present and as empty otherwise, but only on an
		/// unlocked pad.
		/// </summary>
		public void setMech(Mech mech)
		{
			Mech = mech;
			bool hasMech = mech != null;
			setGlows(hasMech, !hasMech);
		}

		/// <summary>
		/// Mech must already be set, because its Template and Id are read throughout. The
		/// upgrade-complete subscription made here is removed in dispose.
		/// </summary>
		public override void init(int index)
		{
			base.init(index);
			m_index = index;
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			GameObject card = UnityUtils.getTransform(Slot, "Card").gameObject;
            UI.UIDispatcher.Instance.OnMechUpgradeComplete += onMechUpgradeComplete;

			if (ClientSettings.POWER_CELLS)
			{
				// The second dimension of 3 matches POWER_CELL_INDEX_MAX.
				m_powerCells = new Transform[Settings.MechMaxCells, 3];

				Transform pb = UnityUtils.getTransform(Slot, "Progress Bar");
				pb.gameObject.SetActive(false);

				pb = UnityUtils.getTransform(Slot, "Label Status");
				pb.gameObject.SetActive(false);
			}
			else
			{
				// Without power cells, the first slider under the card shows the mech's health
				// percentage.
				float percent = player.MechHealthPercentage(Mech);
				UISlider[] sliders = card.GetComponentsInChildren<UISlider>(true);
				sliders[0].value = percent;
			}

			NGUIUtils.setLabel(Slot, "Label Name", Mech.Template.Name);
			updateMechStats();
			NGUIUtils.setClick(Slot, "Button Info", onInfoClicked, true);

			// The mesh is only built when none exists, so a slot filled by copy keeps the mesh it
			// took over.
			if (DisplayObject == null)
			{
				GameObject meshParent = UnityUtils.getTransform(Slot, "Mech").gameObject;
                meshParent.layer = LayerMask.NameToLayer("mech");
				DisplayObject = units.UnitFactory.createDisplayMech(Mech.Template, meshParent, 125f);
				updateComponents(false);
                UnityUtils.SetLayer(DisplayObject, NGUIUtils.LAYER_MECH);
			}

			// In combat the slot becomes a non-draggable button with a launch pad. Outside combat,
			// selling is added only when every hangar is owned and filled.
			if (combat.CombatState.instance != null)
			{
				preventDrag();

				UIButton button = Slot.GetComponent<UIButton>();
				button.enabled = true;
				NGUIUtils.setClick(Slot, onClicked, true);

				if (index == 1)
				{
					Slot.name = "Hangar Slot FTUE";
				}

				centerCard(m_index);
				createPod(index);
			}
			else if (allowSellingRigs())
			{
				RigSellHandler rigSellHandler = NGUITools.AddMissingComponent<RigSellHandler>(Slot);
				rigSellHandler.MechId = Mech.Id;
			}

			addPowerCells();
			updateStateName();
			updateRepairDroneUI();

			// Runs again after createPod so the glows are applied to a pad that may have just been
			// created.
			setMech(Mech);

			UnityUtils.convertStrings(Slot);
			// Animation state is set 0.1 seconds later, with the display mesh passed as the
			// callback data.
			ProcessManager.instance.addCallback(0.1f, setAnim, DisplayObject);
		}

		protected void updateStateName()
		{
			if (ClientSettings.POWER_CELLS)
			{
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				string label = player.getHealthStateName(Mech, true);
				NGUIUtils.setLabel(Slot, "Label Status", label);
			}
		}

		private void setAnim(object data)
		{
			GameObject displayObject = data as GameObject;
			setAnimState(displayObject.GetInstanceID());
		}

		/// <summary>
		/// Scans rows from last to first and activates the first one whose active icon is shown. It
		/// returns false when cells are disabled, the container is missing or hidden, or no cell is
		/// charged, so that the caller can fall back.
		/// </summary>
		public override bool activatePowerCell()
		{
			if (ClientSettings.POWER_CELLS)
			{
				Transform powerCells = UnityUtils.getTransform(Slot, "PowerCells");
				if (powerCells != null && powerCells.gameObject.activeSelf)
				{
					for (int i = Settings.MechMaxCells - 1; i >= 0; i--)
					{
						if (m_powerCells[i, POWER_CELL_INDEX_ACTIVE] != null && m_powerCells[i, POWER_CELL_INDEX_ACTIVE].gameObject.activeSelf)
						{
							UnityUtils.activatePowerCell(m_powerCells[i, POWER_CELL_INDEX_ACTIVE]);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// For each child of PowerCells, in order, fills that row with its three state icons. It
		/// reuses a child already named after the state, or else instantiates the prefab under
		/// "Sprite Icon". Rows already filled are skipped. The number of children must not exceed
		/// Settings.MechMaxCells, or the row index goes out of range.
		/// </summary>
		private void addPowerCells()
		{
			if(ClientSettings.POWER_CELLS)
			{
				//texture and label names
				string[] textures = {
					"Resources/Prefabs/UIPowerCellGold",
					"Resources/Prefabs/UIPowerCellGold_Charging",
					"Resources/Prefabs/UIPowerCellGold_Empty"
				};
				string[] names = {
					POWER_CELL_NAME_ACTIVE,
					POWER_CELL_NAME_CHARGING,
					POWER_CELL_NAME_WAITING
				};

				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				Transform powerCells = UnityUtils.getTransform(Slot, "PowerCells");
				int index = 0;
				foreach (Transform child in powerCells)
				{
					Transform iconParent = UnityUtils.getTransform(child.gameObject, "Sprite Icon");
					for (int i = 0; i < POWER_CELL_INDEX_MAX; i++)
					{
						if (m_powerCells[index, i] == null)
						{
							Transform indicator = UnityUtils.getTransform(child.gameObject, names[i]);
							if (indicator == null)
							{
								indicator = createPowerCellIcon(textures[i], iconParent, NGUIUtils.LAYER_UI, names[i]);
								UnityUtils.doHardCodedBSToPowerCellIcon(indicator);
							}

							m_powerCells[index, i] = indicator;
						}
					}

					index++;

					// Cells stay hidden until tutorial step 17 is done.
					if (player.TutorialData.isDone(17) == false)
					{
						child.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// The name is set so that later lookups by state name find the icon. Vector3.back * 5
		/// places it 5 units toward -z in front of its parent, with no rotation and unit scale.
		/// </summary>
		private Transform createPowerCellIcon(string url, Transform parent, int layer, string name)
		{
			GameObject instance = UnityEngine.Object.Instantiate(TemplateCache.getTemplate(url)) as GameObject;
			instance.name = name;
			UnityUtils.SetLayer(instance, layer);
			instance.transform.parent = parent;
			instance.transform.localPosition = Vector3.back * 5f;
			instance.transform.localRotation = Quaternion.identity;
			instance.transform.localScale = Vector3.one;
			return instance.transform;
		}

		public override bool hasMech(string id)
		{
			return Mech.Id == id;
		}

		/// <summary>
		/// Reuses a pad child named LAUNCH_PAD_NAME if there is one. Otherwise it creates a pad for
		/// indices below totalSlots. Indices below the player's unlocked mech slots hide "Locked"
		/// and play "Up" after 0.1 seconds; for example, with 3 unlocked, index 3 stays locked with
		/// its glows off.
		/// </summary>
		private void createPod(int index)
		{
			if (m_pad == null)
			{
				Transform pt = UnityUtils.getTransform(Slot, LAUNCH_PAD_NAME);
				if (pt != null) m_pad = pt.gameObject;
			}

			if (m_pad == null)
			{
				int total = MechBayController.Instance.totalSlots();
				if (index < total)
				{
					m_pad = createLaunchPad(index);

					Player player = Player.getPlayer(UserSerialization.ELocation.Home);
					int unlocked = player.MechData.getMechSlots();
					if (index < unlocked)
					{
						ProcessManager.instance.addCallback(0.1f, playPadAnim, null);

						Transform locked = UnityUtils.getTransform(m_pad, "Locked");
						locked.gameObject.SetActive(false);
					}
					else
					{
						setPadGlows(m_pad, false, false);
					}

				}
			}
		}

		protected void setGlows(bool ready, bool empty)
		{
			if (m_pad != null && isLocked() == false)
			{
				setPadGlows(m_pad, ready, empty);
			}
		}

		/// <summary>
		/// A slot is locked when its pad's "Locked" child is active. Without a pad, it counts as
		/// unlocked.
		/// </summary>
		private bool isLocked()
		{
			if (m_pad != null)
			{
				Transform locked = UnityUtils.getTransform(m_pad, "Locked");
				return locked.gameObject.activeSelf;
			}

			return false;
		}

		private void playPadAnim(object data)
		{
			if (m_pad != null)
			{
				UnityUtils.playAnimation(m_pad, "Up", false);
			}
		}

		public override void highlight(bool active)
		{
			Transform num = UnityUtils.getTransform(Slot, "Label Slot Number");
			num.gameObject.SetActive(active);
		}

		/// <summary>
		/// Hiding shrinks the rig to 0.001 scale instead of deactivating it.
		/// </summary>
		public virtual void show(bool show)
		{
			Transform rig = UnityUtils.getTransform(Slot, "Rig");
			if (show)
			{
				rig.localScale = Vector3.one;
				setGlows(true, false);
			}
			else
			{
				rig.localScale = Vector3.one * 0.001f;
				setGlows(false, true);
			}
		}

		/// <summary>
		/// The weapon display is updated every frame. The power cell and upgrade timers start at 0,
		/// so the first update refreshes both immediately.
		/// </summary>
		public override void update(MechGrid grid, float time)
		{
			base.update(grid, time);

			if (m_weapon != null)
			{
				m_weapon.displayUpdate(time);
			}

			// The repair timer only runs while it is positive, which updateRepairDroneUI sets when
			// the mech has repair stats.
			if (m_repairTimeout > 0f)
			{
				m_repairTimeout -= time;
				if (m_repairTimeout <= 0f)
				{
					m_repairTimeout = 0.5f;
					updateRepairTime();
				}
			}

			m_powerCellTimeout -= time;
			if (m_powerCellTimeout <= 0f)
			{
				m_powerCellTimeout = 0.5f;
				updatePowerCells();
			}

			m_upgradeTimeout -= time;
			if (m_upgradeTimeout <= 0f)
			{
				m_upgradeTimeout = 0.5f;
				Transform upgrade = UnityUtils.getTransform(Slot, "UpgradeReady");
				if (upgrade != null)
				{
					Player player = Player.getPlayer(UserSerialization.ELocation.Home);
					bool isUpgrading = player.MechData.isUpgrading(Mech);
					Transform go = null;

					go = UnityUtils.getTransform(upgrade.gameObject, "Ready");
					UnityUtils.setActive(go, isUpgrading == false);

					go = UnityUtils.getTransform(upgrade.gameObject, "Upgrading");
					UnityUtils.setActive(go, isUpgrading);

					if (isUpgrading)
					{
						float remaining = 0f;
						player.MechData.getRemainingUpgradeTime(Mech, out remaining);

						go = UnityUtils.getTransform(upgrade.gameObject, "Sprite Filled");
						UISprite sprite = go.GetComponent<UISprite>();
						// The fill is 1 minus remaining, capped at 0.99: a remaining of 0.25 gives
						// 0.75, and a remaining of 0 shows 0.99.
						sprite.fillAmount = Mathf.Min(0.99f, 1f - remaining);
					}

				}
			}
		}

		/// <summary>
		/// Applies the loadout to the display mesh in this order: custom mesh, reflective shader
		/// unless a subclass supplies its own, special ability, ability colour table, then weapon.
		/// </summary>
		public override void updateComponents(bool flash)
		{
			m_components = new System.Collections.Generic.Dictionary<string, ComponentTemplate>();

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			System.Collections.Generic.Dictionary<string, ComponentTemplate> loadout = player.getMechLoadout(Mech, true, false);

			ComponentTemplate component;
			if (loadout.TryGetValue("Custom", out component))
			{
				component.createMesh(DisplayObject, Mech, false, true, null);
			}

			// skip this if using a shader template
			if (HasOwnShader == false)
			{
				MechTemplate.switchToReflectiveShader(DisplayObject);
			}

			units.SpecialAbilityTemplate abilityTemplate = units.SpecialAbilityTemplate.Templates[Mech.Template.SpecialAbility];
			abilityTemplate.apply(Mech.Template, DisplayObject);

			if (loadout.TryGetValue("Ability", out component) && component.LUTIndex != 0)
			{
				Mech.Template.applyLUT(DisplayObject, component.LUTIndex);
			}

			if (loadout.TryGetValue("Weapon", out component))
			{
				// m_components is emptied at the start of each call, so this test passes and the
				// weapon is rebuilt whenever the loadout has a Weapon entry.
				if (m_components.ContainsKey(component.Type) == false || m_components[component.Type] != component)
				{
					disposeWeapon();

					m_weapon = combat.Weapon.Create(DisplayObject, component.Weapon, component, Mech);

					m_components[component.Type] = component;

					if (flash)
					{
						foreach (var obj in m_weapon.Objects)
						{
							UnityUtils.flashObject(obj, false, true);
						}
					}
					// After 0.1 seconds the no-weapon animation is turned off here and turned on
					// in the branch without a weapon.
					ProcessManager.instance.addCallback(0.1f, setNoWeaponAnim, false);
				}
			}
			else
			{
				disposeWeapon();
				m_components.Remove("Weapon");
				ProcessManager.instance.addCallback(0.1f, setNoWeaponAnim, true);
			}
		}

		/// <summary>
		/// replacing and replaced pair up when one slot takes over from another. The new slot takes
		/// the old slot's weapon, and the old slot drops its weapon and mesh references so its
		/// dispose leaves them alone.
		/// </summary>
		public void replacing(MechGridSlot old)
		{
			m_weapon = old.m_weapon;
		}

		public virtual void replaced()
		{
			DisplayObject = null;
			m_weapon = null;
		}

		public virtual void removed()
		{
			setGlows(false, true);
		}

		/// <summary>
		/// data is the bool for the NoWeapon mode. Nothing happens when there is no mesh or no
		/// listener on OnSetAnimation.
		/// </summary>
		private void setNoWeaponAnim(System.Object data)
		{			
			if(DisplayObject != null && units.states.StateDispatcher.instance.OnSetAnimation != null)
			{
				units.states.StateDispatcher.instance.OnSetAnimation(DisplayObject.GetInstanceID(), units.MechAnimController.EMode.NoWeapon, (bool)data, false, -1f);
			}
		}

		/// <summary>
		/// The mesh itself is not destroyed here; clearAnimState receives the slot that follows.
		/// Removing a handler that was never added has no effect, so both unsubscribes are harmless
		/// when OnRepairDroneRemoved was never subscribed.
		/// </summary>
		public override void dispose(GridSlot newSlot)
		{
			if (DisplayObject != null)
			{
                clearAnimState(DisplayObject.GetInstanceID(), newSlot);
				DisplayObject = null;
			}

			UI.UIDispatcher.Instance.OnRepairDroneRemoved -= onRepairDroneRemoved;
            UI.UIDispatcher.Instance.OnMechUpgradeComplete -= onMechUpgradeComplete;

			disposeWeapon();
		}

		/// <summary>
		/// The animation and shader hooks do nothing by default and are overridden by subclasses.
		/// </summary>
		protected virtual void setAnimState(int id)
		{}

        protected virtual void clearAnimState(int id, GridSlot newSlot)
		{ }

		protected virtual bool HasOwnShader
		{
			get { return false; }
		}

		/// <summary>
		/// data is the upgraded Mech. On an id match, the slot reloads its Mech from player data,
		/// so that the new template drives the stats.
		/// </summary>
		private void onMechUpgradeComplete(System.Object data)
        {
            Mech upgradedMech = data as Mech;
            if (upgradedMech.Id == Mech.Id)
            {
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				Mech = player.MechData.getMech(upgradedMech.Id);

                updateMechStats();
            }
        }

		/// <summary>
		/// The upgrade indicator is hidden in combat. Otherwise it is shown after tutorial step 22
		/// when a next template exists and the player's command rank meets that template's
		/// requirement.
		/// </summary>
		private void updateMechStats()
		{
			NGUIUtils.setLabel(Slot, "Label Level", settings.UpgradeMatrix.getLevel(Mech.Template.Id).ToString());
			updateMechStatus();

			Transform upgradeReady = UnityUtils.getTransform(Slot, "UpgradeReady");
			if (upgradeReady != null)
			{
				if(CombatInstance.Active())
				{
					upgradeReady.gameObject.SetActive(false);
				}
				else
				{
					Player player = Player.getPlayer(UserSerialization.ELocation.Home);
					bool visible = false;
					if (player.TutorialData.isDone(22))
					{
						//only valid if have enough command rank
						string next = UpgradeMatrix.getNext(Mech.Template.Id);
						// getNext returning the same id means there is no further upgrade.
						if (next != Mech.Template.Id)
						{
							MechTemplate template = MechTemplate.getTemplate(next);
							visible = player.CommandRank >= template.RequiredCommandRank;
						}
					}

					if (visible)
					{
						NGUIUtils.setClick(upgradeReady.gameObject, onUpgradeClicked, true);
					}
					upgradeReady.gameObject.SetActive(visible);
				}
			}
		}

		private void onUpgradeClicked()
		{
			// A click on the centered slot opens research at the next upgrade. A click on any
			// other slot first centers the grid on this mech.
			MechGridSlot currentSlot = MechBayController.Instance.MechGrid.currentMechGridSlot();
			if (currentSlot.Mech.Id == Mech.Id)
			{
			UIButton.current = null; //prevent re-entrant stack overflow
				ResearchBay.DataToStart = new LoadoutToResearchData { NextUpgrade = true };
				UnityUtils.clickButton(MechBayController.Instance.Screen, "Button Research");
			}
			else
			{
				MechBayController.Instance.MechGrid.centerOn(Mech, false);
			}
		}

		private void disposeWeapon()
		{
			if (m_weapon != null)
			{
				m_weapon.dispose();
				m_weapon = null;
			}
		}

		private void onInfoClicked()
		{
			MechTemplateInfoLayer layer = new MechTemplateInfoLayer(Mech, Mech.Template, null, MechBayController.Instance.gameObject);
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(layer);
		}

		/// <summary>
		/// With no repair stats, the drone is hidden and the refresh stops. Otherwise "n" fills the
		/// name, "t" fills the time, a 0.5 second refresh starts, and the slot listens for the
		/// drone being removed.
		/// </summary>
		private void updateRepairDroneUI()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			System.Collections.Generic.Dictionary<string, string> stats = player.MechData.getRepairStats(Mech.Id);

			Transform drone = UnityUtils.getTransform(Slot, "Drone");
			drone.gameObject.SetActive(stats != null);

			m_repairTimeout = 0f;
			if (stats != null)
			{
				NGUIUtils.setLabel(drone.gameObject, "Label Name", stats["n"]);

				Transform go = UnityUtils.getTransform(drone.gameObject, "Label Days");
				NGUIUtils.setLabel(go.gameObject, "Label", stats["t"]);
				m_repairTimeout = 0.5f;
                UI.UIDispatcher.Instance.OnRepairDroneRemoved += onRepairDroneRemoved;
			}
		}

		protected void hideRepairDroneUI()
		{
			Transform drone = UnityUtils.getTransform(Slot, "Drone");
			drone.gameObject.SetActive(false);

			m_repairTimeout = 0f;
		}

		/// <summary>
		/// Expects repair stats to still exist. It runs only while m_repairTimeout is active.
		/// </summary>
		private void updateRepairTime()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			Transform drone = UnityUtils.getTransform(Slot, "Drone");
			System.Collections.Generic.Dictionary<string, string> stats = player.MechData.getRepairStats(Mech.Id);

			Transform go = UnityUtils.getTransform(drone.gameObject, "Label Days");
			NGUIUtils.setLabel(go.gameObject, "Label", stats["t"]);
		}

		/// <summary>
		/// Rerunning updateRepairDroneUI hides the drone once the mech no longer has repair stats.
		/// </summary>
		private void onRepairDroneRemoved(System.Object data)
		{
			if ((string)data == Mech.Id)
			{
				updateRepairDroneUI();
			}
		}

		/// <summary>
		/// A locked pad shows the locked popup. Otherwise the mech's grid index is sent to
		/// OnMechSlotClicked.
		/// </summary>
		private void onClicked()
		{
			if (isLocked())
			{
				showLockedPopup();
			}
			else if (Mech != null)
			{
				int index = MechBayController.Instance.MechGrid.slotIndex(Mech.Id);
				UI.UIDispatcher.Instance.OnMechSlotClicked(index);
			}
		}

		/// <summary>
		/// Each child of Card/PowerCells maps to row j and to times[j], so times needs at least one
		/// entry per child. After sorting, ready cells come first.
		/// </summary>
		private void updatePowerCells()
		{
			Transform rig = UnityUtils.getTransform(Slot, "Rig");
			rig = UnityUtils.getTransform(rig.gameObject, "Card");
			rig = UnityUtils.getTransform(rig.gameObject, "PowerCells");
			if (ClientSettings.POWER_CELLS == false)
			{
				rig.gameObject.SetActive(false);
				return;
			}

			System.Collections.Generic.List<long> times = new System.Collections.Generic.List<long>();
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			player.MechData.remainingPowerCellRechargeTimes(Mech.Id, times);
			times.Sort(sortPowerCell);

			int j = 0;
			foreach (Transform child in rig)
			{
				Transform charging = UnityUtils.getTransform(child.gameObject, "Charging");

				if (times[j] == 0)
				{
					UnityUtils.setActive(charging, false);
					UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_ACTIVE], true);
					UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_CHARGING], false);
					UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_WAITING], false);
				}
				else
				{
					UIProgressBar pb = charging.GetComponentInChildren<UIProgressBar>();
					float amount = 0f;
					long time = player.MechData.powerCellRechargeTime(Mech.Id);

					// A time at or above the full recharge time shows the waiting icon and "-"
					// with an empty bar. A shorter time shows the charging icon, for example 150
					// of 600 giving a bar of 1 - 150/600 = 0.75.
					if (times[j] >= time)
					{
						UnityUtils.setActive(charging, true);
						UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_ACTIVE], false);
						UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_CHARGING], false);
						UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_WAITING], true);
						NGUIUtils.setLabel(child.gameObject, "Label Charging", "-");
					}
					else
					{
						UnityUtils.setActive(charging, true);
						UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_ACTIVE], false);
						UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_CHARGING], true);
						UnityUtils.setActive(m_powerCells[j, POWER_CELL_INDEX_WAITING], false);
						NGUIUtils.setLabel(child.gameObject, "Label Charging", TimeUtils.format(times[j]));
						amount = times[j];
						amount /= time;
						amount = 1f - amount;
					}

					if (pb != null)
					{
						pb.value = amount;
					}
				}

				j++;
			}
		}

		/// <summary>
		/// Zero, meaning ready, is treated as long.MaxValue, and the comparison is reversed so
		/// values sort from largest to smallest. For example, {50, 0, 300} becomes {0, 300, 50}.
		/// </summary>
		private int sortPowerCell(long i1, long i2)
		{
			if (i1 == 0)
			{
				i1 = long.MaxValue;
			}

			if (i2 == 0)
			{
				i2 = long.MaxValue;
			}

			return i2.CompareTo(i1);
		}

		private bool allowSellingRigs()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			if (player.ownedHangarSlots() != Settings.Hangars.Length)
			{
				//must own all hangar slots to sell rigs
				return false;
			}

			if (player.MechData.totalMechs() != Settings.Hangars.Length)
			{
				//must have all hangar slots filled
				return false;
			}

			return true;
		}

		private void updateMechStatus()
		{
			if(combat.CombatState.instance == null)
			{
			}
		}
	}
}
