/*
 * Drives the loadout screen for the mech selected in the grid. The constructor switches grid slots
 * to loadout mode, hides the other mechs, builds the rig selector, component list, stats and slot
 * panels, and subscribes to component popup events. While any popup is open, a blurred backdrop
 * and a full-screen collider sit behind it. When the last popup closes, update counts a short
 * timer down before the backdrop is removed. A background or stats click sets that timer to zero
 * instead. dispose unsubscribes, restores the grid when returning to the main or PVP bay, and then
 * tears down the panels.
 */
using combat;
using metaMap;
using System.Collections.Generic;
using Engine.audio;
using UI;
using UnityEngine;
using settings;
using units.states;
using utils;
using units;
using world.ui.mechbay;

namespace world.ui.mechbay
{
	/// <summary>
	/// Payload handed to the research screen when leaving the loadout; Store fills only the
	/// template and IsCertificate.
	/// </summary>
	public class LoadoutToResearchData
	{
		public ComponentTemplate ComponentTemplate;
		
		public string ComponentSlot;
		
		public bool IsCertificate;
		
		public bool Inventory;
		
		public bool NextUpgrade;
	}
	
	public class LoadoutBay : WorldBay
	{
		/// <summary>
		/// Static request read by MainBay.update, which keeps clicking its Loadout button while
		/// this is non-null.
		/// </summary>
		public static string StartingType = null;
		
		/// <summary>
		/// Delay in seconds, in the same units as the time passed to update.
		/// </summary>
		private const float BACKGROUND_DISPOSE_DELAY = 0.25f;
		
		private RigSelector m_rigSelector;
		
		private ComponentList m_componentList;
		
		private RigStats m_rigStats;
		
		private Slots m_slots;
		
		private Transform m_button;
		
		private Transform m_scroll;
		
		private GameObject m_blurredBackground;
		
		private Transform m_statsTransform;
		
	    protected Mech m_currentMech;
		
		/// <summary>
		/// Running sum of popup event values, so 0 means no popup is open and 2 means two are
		/// stacked.
		/// </summary>
		private int m_popupCount;
		
		/// <summary>
		/// True by default; a background or stats click clears it so the next close removes the
		/// backdrop at once, and update sets it back after a delayed disposal.
		/// </summary>
		private bool m_delayDispose = true;
		
		private float m_delayDisposeTimer;
		
		/// <summary>
		/// Set when the last popup closes; update then counts m_delayDisposeTimer down and disposes
		/// the backdrop.
		/// </summary>
		private bool m_disposingBackground;

		public LoadoutBay(MechBayController controller, ComponentList.Topic componentTopic, bool inventory, ComponentTemplate startingTemplate, bool centerOnRig) : base(controller)
		{
			m_mechBay.MechGrid.setAllSlotsToLoadout();
			if(centerOnRig)
			{
				centerOn(0);
			}
			MechGridSlot mechGridSlot = m_mechBay.MechGrid.currentMechGridSlot();
			m_currentMech = mechGridSlot.Mech;
			m_rigSelector = createRigSelector(m_screen);
			m_componentList = new ComponentList(m_screen, componentTopic, inventory, startingTemplate);
			m_rigStats = new RigStats(m_screen);
			m_slots = new Slots(m_screen, m_componentList);
			m_mechBay.MechGrid.showNonCurrentMechs(false);
			// The scroll collider is remembered only if it was active, so dispose reactivates only
			// what this screen hid.
			Transform scroll = utils.UnityUtils.getTransform(controller.Screen, "Drag Scoll View Collider");
			if(scroll.gameObject.activeSelf)
			{
				m_scroll = scroll;
				m_scroll.gameObject.SetActive(false);
			}
			m_popupCount = 0;
			m_button = utils.UnityUtils.getTransform(m_screen, "Box Collider");
			m_button.gameObject.SetActive(false);
			utils.NGUIUtils.setClick(m_button.gameObject, "Container", onBackgroundClick);
			utils.NGUIUtils.setClick(m_screen, "Components", onBackgroundClick);
			utils.NGUIUtils.setClick(m_screen, "Button Stats", onStatsClick);
			Transform slots = utils.UnityUtils.getTransform(m_screen, "Slots");
			m_statsTransform = utils.UnityUtils.getTransform(slots.gameObject, "Stats");
			updateUpgradeButton();
			UIDispatcher.Instance.OnComponentPopup += onComponentPopup;
			m_delayDisposeTimer = m_delayDispose ? BACKGROUND_DISPOSE_DELAY : 0;
			updateMechAnimation();
		}
		
		private void updateMechAnimation()
		{
			Player p = Player.getPlayer();
			int gameObjId = m_mechBay.MechGrid.currentMechGridSlot().DisplayObject.GetInstanceID();
			var loadout = p.MechData.getLoadout(m_currentMech.Id);
			// Loadout keys are component type indices as strings, so a Reactor entry selects the
			// research pose; without it, research is switched off and the no-weapon pose is
			// played.
			var hasComponents = loadout.ContainsKey(((int)ComponentEnums.EType.Reactor).ToString());
			if(hasComponents)
			{
				StateDispatcher.instance.OnSetAnimation(gameObjId, MechAnimController.EMode.Research, true, false);				
			}
			else
			{
				StateDispatcher.instance.OnSetAnimation(gameObjId, MechAnimController.EMode.Research, false, false);				
				StateDispatcher.instance.OnSetAnimation(gameObjId, MechAnimController.EMode.NoWeapon, true, false);
			}
		}
		
		protected virtual RigSelector createRigSelector(GameObject parent)
		{
			return new RigSelector(parent);
		}
		
		public override void dispose(Bay bay)
		{
			MechGridSlot mechGridSlot = m_mechBay.MechGrid.currentMechGridSlot();
			// The delegate may have no subscribers, so it is invoked only when non-null.
			if(StateDispatcher.instance.OnSetAnimation != null)
			{
				int gameObjId = mechGridSlot.DisplayObject.GetInstanceID();
				StateDispatcher.instance.OnSetAnimation(gameObjId, MechAnimController.EMode.Research, false, false);				
			}
			UserSerialization.savePlayerForCache();
			UIDispatcher.Instance.OnComponentPopup -= onComponentPopup;
			// When the whole mech bay is closing, the grid is not restored and the starting
			// template is left as it is.
			if(!m_mechBay.Disposing)
			{
				m_mechBay.StartingObjectTemplate = null;
				// Only a move to the PVP or main bay shows the other mechs again, recenters on
				// index 1 and re-enables the scroll collider.
				if(bay is PVPBay || bay is MainBay)
				{
					m_mechBay.MechGrid.updateAllSlots();
					m_mechBay.MechGrid.showNonCurrentMechs(true);
					centerOn(1);
					if(m_scroll != null)
					{
						m_scroll.gameObject.SetActive(true);
					}
				}
			}
			// The backdrop is removed at once here, whatever time is left on the countdown.
			disposeBackground();
			m_rigSelector.dispose();
			m_rigSelector = null;
			m_componentList.dispose();
			m_componentList = null;
			m_rigStats.dispose();
			m_rigStats = null;
			m_slots.dispose();
			m_slots = null;
			m_currentMech = null;
			m_statsTransform = null;
			base.dispose(bay);
		}
		
		public override void update(float time)
		{
			base.update(time);
			// Example: the timer starts at 0.25 and frames of 0.1 pass; after the third update it
			// reaches -0.05 and the backdrop is disposed.
			if(m_disposingBackground)
			{
				m_delayDisposeTimer -= time;
				if(m_delayDisposeTimer <= 0)
				{
					disposeBackground();
					m_delayDispose = true;
				}
			}
			m_componentList.update(time);
			m_slots.updateResearch(time);
		}
		
		/// <summary>
		/// Does nothing here; the constructor calls it with 0 and dispose with 1, so subclasses
		/// decide what centering means.
		/// </summary>
		protected virtual void centerOn(int index)
		{
			
		}
		
		protected override string ScreenName
		{
			get
			{
				return "Loadout";
			}
		}
		
		public override bool ShowMechStatus
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// When another mech is chosen, all panels are rebound to it and the other mechs stay
		/// hidden.
		/// </summary>
		public override void slotUpdated()
		{
			base.slotUpdated();
			m_mechBay.MechGrid.showNonCurrentMechs(false);
			m_currentMech = m_mechBay.MechGrid.currentMechGridSlot().Mech;
			updateUpgradeButton();
			setCurrentRig();
		}
		
		private void disposeBackground()
		{
			// Also cancels any pending countdown, so a new popup does not lose its fresh backdrop
			// to an old timer.
			if(m_blurredBackground != null)
			{
				BlurredBackBufferDeferred.Dispose(m_blurredBackground);
				m_blurredBackground = null;
			}
			m_disposingBackground = false;
			m_delayDisposeTimer = 0;
		}
		
		private void onComponentPopup(object data)
		{
			// Only the transitions from 0 to open and from 1 to closed matter. Example: 0 + 1
			// builds the backdrop, 1 + 1 changes nothing, and 1 - 1 starts the removal.
			int value = (int)data;
			if(m_popupCount == 0 && value > 0)
			{
				m_button.gameObject.SetActive(true);
				// If the stats panel sits above local y 200, its button is clicked before the
				// backdrop is built.
				if(m_statsTransform.localPosition.y > 200)
				{
					utils.UnityUtils.clickButton(m_screen, "Button Stats");
				}
				// Any earlier backdrop is removed first, so only one exists at a time.
				disposeBackground();
				m_blurredBackground = BlurredBackBufferDeferred.Create(null, null);
				BlurredBackBufferDeferred blurred = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
				blurred.Parent = m_button.parent;
				blurred.Position = 0;
				// Each object is looked up by name, and a missing one is simply skipped.
				GameObject rigs = GameObject.Find("Rigs");
				if(rigs != null)
				{
					blurred.AddToDisabledList(rigs);
				}
				GameObject background = GameObject.Find("BackgroundCamera");
				if(background != null)
				{
					blurred.AddCamera(background.camera);
				}
				GameObject mech = GameObject.Find(("MechCamera"));
				if(mech != null)
				{
					blurred.AddCamera(mech.camera);
				}
				GameObject grid = GameObject.Find("Grid");
				if(grid != null)
				{
					List<Transform> cards = new List<Transform>();
					utils.UnityUtils.getTransforms(grid, "Card", cards);
					foreach(Transform card in cards)
					{
						// Only cards active in the hierarchy are hidden and handed to the
						// backdrop's disabled list, so cards that were already hidden are not
						// touched.
						if(card.gameObject.activeInHierarchy)
						{
							card.gameObject.SetActive(false);
							blurred.AddToDisabledList(card.gameObject);
						}
					}
				}
			}
			else if(m_popupCount == 1 && value < 0)
			{
				m_button.gameObject.SetActive(false);
				m_disposingBackground = true;
				// The countdown starts at 0.25 seconds unless a click cleared m_delayDispose, in
				// which case the next update disposes the backdrop.
				m_delayDisposeTimer = m_delayDispose ? BACKGROUND_DISPOSE_DELAY : 0;
			}
			m_popupCount += value;
		}
		
		private void onBackgroundClick()
		{
			AudioManager.Instance.queue("hangarCloseComponentPopup");
			m_componentList.backgroundClicked();
			m_delayDispose = false;
		}
		
		private void onStatsClick()
		{
			m_componentList.backgroundClicked();
			m_delayDispose = false;
		}
		
		protected bool componentTypeActive(string type)
		{
			Player p = Player.getPlayer();
			int index = Player.getComponentTypeIndex(type);
			int level = p.MechData.getComponentSlotLevel(m_currentMech.Id, index);
			// A slot level of 0 counts as inactive; any positive level counts as active.
			return level > 0;
		}		
		
		public virtual void updateItemStates()
		{
			updateNotifs();
			updateMechAnimation();
		}
		
		protected virtual void updateNotifs() {}
		
		public virtual void setItemStats(int logicalIndex, ComponentTemplate template)
		{
			
		}
		
		private void setCurrentRig()
		{
			// Pushes the same mech to all four panels so they stay in step.
			m_rigSelector.setCurrentRig(m_currentMech);
			m_componentList.setCurrentRig(m_currentMech);
			m_slots.setCurrentRig(m_currentMech);
			m_rigStats.update(m_currentMech);
		}
		
		private void updateUpgradeButton()
		{
			MechGridSlot mechGridSlot = m_mechBay.MechGrid.currentMechGridSlot();
			Transform ready = utils.UnityUtils.getTransform(mechGridSlot.Slot, "UpgradeReady");
			ready.gameObject.SetActive(false);
		}
	}
}
