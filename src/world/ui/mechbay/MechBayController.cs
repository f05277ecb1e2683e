/*
 * Runs the hangar screen. Create instantiates the prefab, adds the plain, PvP or challenge PvP
 * controller, and passes it one-shot starting values; Unity's Start then builds the screen layer,
 * mech grid, HUD and first bay. At most one Bay is current: setCurrentBay disposes the old one
 * before activating the new one. Update ticks the home player's timers and forwards repair and
 * grid-slot changes to the current bay. OnDestroy undoes Start's global changes unless the
 * application is quitting. Order and ChallengeOrder hold the six slot mech ids that PvP bays read.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using settings;

using Engine.audio;

using world.tutorial;
using combat;
using Platform;
using UI;
using utils;

namespace world.ui.mechbay
{
	public class MechBayController : MonoBehaviour
	{	
		/// <summary>
		/// Reset to false in OnDestroy, so it only affects the hangar instance that is open.
		/// </summary>
		public static bool DisableMarketButton = false;
	
		/// <summary>
		/// Other code sets these statics before Create to preselect a mech. Create reads and clears
		/// both, and a non-null StartingMechTemplate replaces the template passed in as an
		/// argument.
		/// </summary>
		public static MechTemplate StartingMechTemplate = null;
		public static string StartingMechId = null;

		public bool Disposing = false;
	    public string Location;

	    public List<Mech> ApplicableMechs;
		
		private GameObject m_screen;
		private GameObject m_backButton;
		private Engine.Layer m_screenLayer;
		private Bay m_currentBay = null;
		private MechGrid m_mechGrid;
		private PlayerHud m_playerHud;
		private ObjectTemplate m_startingObjectTemplate;
		private MechTemplate m_startingMechTemplate;
		private string m_startingMechId;
		private string m_zingTarget;
		private bool m_wideScreen;
		
		public static MechBayController Instance = null;

		public static MechBayController Create(bool pvp, ObjectTemplate startingTemplate, string zingTarget, MechTemplate startingMechTemplate, string location)
		{
			// Rendering stays paused until OnDestroy resumes it.
			UnityUtils.pauseRendering(true);
			
			GameObject screen = NGUIUtils.Create("UI/Combat/Hangar", NGUIUtils.ELayer.Bottom);
			
			MechBayController component = null;
			// PvP picks the challenge controller when the current meta sector is a mech challenge;
			// otherwise the base controller is used.
			if (pvp) {
				if (MetaMap.isMechChallenge(CombatState.MetaSectorId)) {
					component = screen.AddComponent<ChallengePVPMechBayController>();
				} else {
					component = screen.AddComponent<PVPMechBayController>();
				}
			} else {
				component = screen.AddComponent<MechBayController>();
			}
			if (StartingMechTemplate != null) {
				startingMechTemplate = StartingMechTemplate;
				StartingMechTemplate = null;
			}
			
			string startingMech = null;
			if (StartingMechId != null) {
				startingMech = StartingMechId;
				StartingMechId = null;
			}
			
			component.m_screen = screen;
			component.m_startingObjectTemplate = startingTemplate;
			component.m_startingMechTemplate = startingMechTemplate;
			component.m_startingMechId = startingMech;
			component.m_wideScreen = false;
			component.m_zingTarget = zingTarget;
	        component.Location = location;

	        NGUIUtils.setTarget(screen, screen);

            // Music stays dampened until OnDestroy undampens it.
            Engine.audio.AudioManager.Instance.dampenMusic(true);

			return component;
		}
		
		protected virtual void Start()
		{
			// Instance is assigned here rather than in Create, so it stays null until Start runs.
			Instance = this;
		    Disposing = false;

			Player player = Player.getPlayer( UserSerialization.ELocation.Home );

            UIWidget uiWidget = m_screen.GetComponent<UIWidget>();
            // Anchors the root to the UI camera through its UIWidget or, failing that, its
            // UIPanel; one of the two must be present.
            if (uiWidget != null)
            {
                uiWidget.SetAnchor(NGUIUtils.UiCam.transform);
            }
            else
            {
                // Try to set the panel
                UIPanel uiPanel = m_screen.GetComponent<UIPanel>();
                uiPanel.SetAnchor(NGUIUtils.UiCam.transform);	
            }

			units.MechAnimController.RANDOMISE_IDLE = true;
			
			// Every existing layer is removed before this screen's layer is pushed, but OnDestroy
			// removes only m_screenLayer.
			Engine.LayerManager.Current.removeAll();
			m_screenLayer = new Engine.ScreenLayer();
			Engine.LayerManager.Current.addLayer(m_screenLayer);
			
			UIDispatcher.Instance.showHud(false);
			NGUIUtils.DynamicLayer.SetActive(false);

			NGUIUtils.enableItemCamera(false, true);

			Transform localScreen = UnityUtils.getTransform(m_screen, LocalScreen);
			if (!closeButtonActive(player)) {
				Transform t = UnityUtils.getTransform(localScreen.gameObject, "Button Close");
				t.gameObject.SetActive(false);
			} else {
				NGUIUtils.setClick(localScreen.gameObject, "Button Close", onClose);
			}

			// Runs after the close-button setup and before the grid and bay are built.
			UnityUtils.convertStrings(m_screen);
			
			player.updateRepairs();

			UIDispatcher.Instance.OnMechStartRepair += onMechStartRepair;
			UIDispatcher.Instance.OnMechRepairComplete += onMechRepairComplete;

			// The grid must exist before updateCameraTarget and startingBay run, because both read
			// it.
			m_mechGrid = createMechGrid(m_screen);

			Transform t1 = UnityUtils.getTransform(m_screen, "Nav Bar");			
			m_playerHud = new PlayerHud(t1.gameObject, false, false);
			
			
			m_backButton = UnityUtils.getTransform(m_screen, "Button Back").gameObject;
			
			updateCameraTarget();

			setCurrentBay(startingBay());
			
			updateTutorial();

			// The highlight and the starting-mech focus run through ProcessManager callbacks after
			// 0.75 and 0.5 seconds instead of inside Start.
			if (m_zingTarget != null) {
				Engine.ProcessManager.instance.addCallback(0.75f, createZingFX, null);			
			}
			
			if (m_startingMechTemplate != null || m_startingMechId != null) {
				Engine.ProcessManager.instance.addCallback(0.5f, setStartingMech, null);	
			}

			StatsManager.shop("mech_bay", "display", null);

            // switchToCustomizeBayAfterStart fills this list before Start. An empty list shows a
            // notice; a non-empty one schedules goCustomizeBay with zero delay.
            if (ApplicableMechs != null)
		    {
                if (ApplicableMechs.Count == 0)
                {
                    var popup = new Engine.PopupLayer(Localizer.lookup("notices", "no_applicable_mechs_desc"), Engine.PopupLayer.EType.Ok);
                    popup.Header = Localizer.lookup("notices", "no_applicable_mechs");
                    popup.Icon = "ic_Alert";
                    Engine.LayerManager.Current.addLayer(popup);
                }
                else
                {
                    Engine.ProcessManager.instance.addCallback(0, goCustomizeBay, null);
                }
		    }

        }

        /// <summary>
        /// Centers the grid on the first applicable mech and empties the list so that jump happens
        /// once. It then simulates a Customize click and activates Main.
        /// </summary>
        private void goCustomizeBay(object data)
        {
            if (ApplicableMechs != null && ApplicableMechs.Count > 0)
            {
                m_mechGrid.centerOn(ApplicableMechs[0], true);
                ApplicableMechs.Clear(); // So it only happens once
                ApplicableMechs = null;
            }

            UnityUtils.clickButton(m_screen, "Button Customize");
            Transform t = UnityUtils.getTransform(m_screen, "Main");
            t.gameObject.SetActive(true);
        }

		/// <summary>
		/// Cleanup is skipped while the application is quitting, but Instance is cleared either
		/// way. Disposing is raised before the bay is disposed.
		/// </summary>
		private void OnDestroy()
		{
			if (!Engine.ProcessManager.ApplicationQuitting) {
				Disposing = true;
				// A null successor tells the outgoing bay that no bay replaces it.
				disposeCurrentBay(null);
				m_mechGrid.dispose();
				m_playerHud.dispose();
				UIDispatcher.Instance.showHud(true);
				UnityUtils.pauseRendering(false);
				
				UIDispatcher.Instance.OnMechStartRepair -= onMechStartRepair;
				UIDispatcher.Instance.OnMechRepairComplete -= onMechRepairComplete;
				
				units.MechAnimController.RANDOMISE_IDLE = false;
				DisableMarketButton = false;
				
				// The dynamic layer, item camera and screen layer are restored only while a
				// LayerManager is current.
				if (Engine.LayerManager.Current != null) {
					NGUIUtils.DynamicLayer.SetActive(true);
					NGUIUtils.enableItemCamera(false, false);
					Engine.LayerManager.Current.removeLayer(m_screenLayer);
				}
				
				if (ApplicableMechs != null) {
					ApplicableMechs.Clear();
				}
				ApplicableMechs = null;
				
				m_screen = null;
				m_backButton = null;
				m_screenLayer = null;
				m_currentBay = null;
				m_mechGrid = null;
				m_playerHud = null;
				m_startingObjectTemplate = null;
				m_startingMechTemplate = null;
				m_zingTarget = null;
				
				if (WorldDispatcher.instance != null) {
					WorldDispatcher.instance.OnSetStartingLayer();
				}
				
				if (UIDispatcher.Instance != null && UIDispatcher.Instance.OnObjectivesUpdated != null) {
					UIDispatcher.Instance.OnObjectivesUpdated();
				}
				
				MemoryManager.ReleaseScreenAssets();
				Engine.audio.AudioManager.Instance.undampenMusic();
			}
			Instance = null;
		}

        public GameObject Screen
		{
			get { return m_screen; }
		}
		
		public MechGrid MechGrid
		{
			get { return m_mechGrid; }
		}

		public ObjectTemplate StartingObjectTemplate
		{
			get { return m_startingObjectTemplate; }
			set { m_startingObjectTemplate = value; }
		}
		
		public bool WideScreen 
		{
			get { return m_wideScreen; }
		}

		/// <summary>
		/// These virtual defaults (no order, zero slots, no-op setters) serve the non-PvP hangar;
		/// the PvP controllers override them.
		/// </summary>
		public virtual Order Order 
		{
			get { return null; }
		}
		
		public virtual void createOrder()
		{
		}
		
		public virtual void setMechId(int index, string id)
		{
		}
		
		public virtual int totalSlots()
		{
			return 0;
		}
		
		public virtual string LocalScreen
		{
			// Within this class only Create writes m_wideScreen, always as false, so this resolves
			// to "Nav Bar" unless a subclass overrides it.
			get { return (WideScreen ? "Main" : "Nav Bar"); }
		}
		 
		public virtual bool closeButtonActive(Player player)
		{
			return true;	
		}
		
		public void back()
		{
			// Simulates a back-button click. DontRequireReceiver avoids an error when no component
			// handles OnClick.
			m_backButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		
		public void showContextMenu(bool show)
		{
			Transform t = UnityUtils.getTransform(Screen, "Context Menu");
			t.gameObject.SetActive(show);
		}

        /// <summary>
        /// Resolves each template id to the player's owned mech instance and skips ids that yield
        /// no instance or no mech. It only takes effect when called before Start, because Start
        /// alone reads ApplicableMechs.
        /// </summary>
        public void switchToCustomizeBayAfterStart(string[] validMechIds)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            ApplicableMechs = new List<Mech>();
            foreach (string mechId in validMechIds)
            {
                string instanceId = player.MechData.getMechWithTemplate(mechId);
                if (string.IsNullOrEmpty(instanceId))
                {
                    continue;
                }

                Mech mech1 = player.MechData.getMech(instanceId);
                if (mech1 != null)
                {
                    ApplicableMechs.Add(mech1);
                }
            }
        }

        public void closeToResearchScreen(string mechId, LoadoutToResearchData data)
        {
            openResearchFromLoadout(data);
        }

        private void openResearchFromLoadout(LoadoutToResearchData data)
        {
            // The static data must be in place before the ForwardToResearch click. The bay is then
            // replaced directly with one built from the currently centered mech.
            ResearchBay.DataToStart = data;

            UnityUtils.clickButton(Instance.gameObject, "Button ForwardToResearch");

            setCurrentBay(new world.ui.mechbay.ResearchFromLoadoutBay(this, MechGrid.currentMechGridSlot().Mech, data.Inventory, data.ComponentTemplate));
        }

        
        public void close()
		{
			UnityEngine.Object.Destroy(m_screen);
		}
		
		/// <summary>
		/// Requires a current bay, which exists from Start until OnDestroy.
		/// </summary>
		public void updateMech(Mech mech)
		{
			m_mechGrid.updateMech(mech);
			m_currentBay.updateMech();
		}
		
		protected virtual Bay startingBay()
		{
			return new MainBay(this);
		}

		protected virtual MechGrid createMechGrid(GameObject parent)
		{	
			return new MechGrid(parent);
		}

		/// <summary>
		/// Repair, boost, power-cell, upgrade and research timers tick every frame. The bay is told when a repair
		/// finishes or the grid settles on a different slot.
		/// </summary>
		protected virtual void Update()
		{
			float deltaTime = Time.deltaTime;
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			if (player.updateRepairs()) {
				m_currentBay.mechRepaired();
			}

            player.Boosts.updateTimers();
			player.MechData.updatePowerCellTimers();
			player.MechData.updateUpgradeTimers();
			player.Research.updateTimers();
			
			if (m_mechGrid.update(deltaTime)) {
				m_currentBay.slotUpdated();
				updateCameraTarget();
			}
			m_currentBay.update(deltaTime);
		}
		
		/// <summary>
		/// Sets the y position of the child named ".75" to the current mech's CameraHeight, using
		/// 64 when the template gives 0. Example: 0 gives y 64, and 80 gives y 80. With no current
		/// slot, the position is left unchanged.
		/// </summary>
		private void updateCameraTarget()
		{
			MechGridSlot slot = m_mechGrid.currentMechGridSlot();
			if (slot != null) {
				Transform t = UnityUtils.getTransform(this.gameObject, ".75");
				float height = slot.Mech.Template.CameraHeight;
				height = ( height == 0 ? 64f : height );
				Vector3 pos = t.localPosition;
				pos.y = height;
				t.localPosition = pos;
			}
		}
		
		protected virtual void onClose()
		{
			close();
		}

		/// <summary>
		/// The outgoing bay receives the incoming one in dispose. The new bay then gets setCurrent
		/// and slotUpdated, so it starts from the grid's current slot.
		/// </summary>
		public void setCurrentBay(Bay bay)
		{
			disposeCurrentBay(bay);
			
			m_currentBay = bay;
			m_currentBay.setCurrent();
			m_currentBay.slotUpdated();
			
			updateCameraTarget();
        }
		
		/// <summary>
		/// An exception from dispose is logged with both bays and swallowed, so setCurrentBay still
		/// installs the new bay.
		/// </summary>
		private void disposeCurrentBay(Bay bay)
		{
			Bay b = m_currentBay;
			try {
				if (m_currentBay != null) {
					m_currentBay.dispose(bay);
					m_currentBay = null;
				}
			} catch ( Exception e ) {
				Logger.Crash("disposeCurrentBay bay=" + ( bay == null ? "null" : bay.ToString()) + " m_currentBay=" + ( b == null ? "null" : b.ToString() ) );
				Logger.Exception(e);
			}
		}
		
		protected virtual void updateTutorial()
		{
			if (TutorialManager.OnStopPulsing != null) {
				TutorialManager.OnStopPulsing(null);
			}
		}
		
		private void onMechStartRepair(object data)
		{
			Player player = Player.getPlayer( UserSerialization.ELocation.Home );
			
			// The event data is a mech instance id. Updating its grid slot shows the repair state.
			string id = (string)data;
			Mech mech = player.MechData.getMech(id);
			
			MechGrid.updateSlot(mech);
		}
		
		private void onMechRepairComplete(object data, MechData.ECompleteType repairType)
		{
			// Only repairs that end by expiry play a sound.
			if (repairType == MechData.ECompleteType.Expire) {
				AudioManager.Instance.queue("hangarRepairExpired", 0);	
			}
		}

		/// <summary>
		/// Adds a highlight under the child named by m_zingTarget, with a TimedDie whose Timeout is
		/// 1 second. If the child is not found, nothing happens.
		/// </summary>
		private void createZingFX(object data)
		{
			if (m_zingTarget != null) {
				Transform t = UnityUtils.getTransform(this.gameObject, m_zingTarget);
				if (t != null) {
					GameObject obj = UnityUtils.createUIObject("UI/Game/ButtonHighlight");
					obj.transform.parent = t.transform;
					obj.transform.position = Vector3.zero;
					obj.transform.localPosition = Vector3.zero;
					obj.transform.localScale = Vector3.one;	
					var timedDie = obj.AddComponent<TimedDie>();
					timedDie.Timeout = 1f;
				}
			}
		}

		public List<Camera> additionalCameras()
		{
			Transform camera3d = UnityUtils.getTransform(this.gameObject, "MechCamera");
			Transform camera2d = UnityUtils.getTransform(this.gameObject, "BackgroundCamera");

			// Cameras come in the order background, then mech, then the first UIRoot's foreground
			// UI camera if it is active.
			List<Camera> cams = new List<Camera> {
                camera2d.camera,
                camera3d.camera
            };

			if (UIRoot.list.Count > 0) {
				Transform item = UnityUtils.getTransform((UIRoot.list [0] as UIRoot).gameObject, "UICamera Foreground");
				if (item != null && item.gameObject.activeSelf) {
					cams.Add(item.camera);
				}
			}
			
			return cams;
		}
		
		/// <summary>
		/// A starting template takes priority over a starting id. A matching slot is centered, a
		/// sound plays, and its display object is flashed 0.5 seconds later.
		/// </summary>
		private void setStartingMech(object data)
		{
			if (m_mechGrid != null) {
				MechGridSlot slot = null;
				if (m_startingMechTemplate != null) {
					slot = m_mechGrid.getSlotOfType(m_startingMechTemplate);
				} else if (m_startingMechId != null) {
					slot = m_mechGrid.getSlot(m_startingMechId) as MechGridSlot;
				}
				
				if (slot != null) {
					m_mechGrid.centerOn(slot.Mech, false);
					AudioManager.Instance.queue("rigSplash", 0);
					Engine.ProcessManager.instance.addCallback(0.5f, flashMech, slot.DisplayObject);	
				}
			}
		}
		
		private void flashMech(object data)
		{
			// The cast comparison uses Unity's overloaded equality, which also rejects a destroyed
			// GameObject.
			if (data != null && data is GameObject && (data as GameObject) != null) {
				UnityUtils.flashObject(data as GameObject, true, true);
			}
		}
	}
	
	/// <summary>
	/// Six mech ids. In the base order, indices 0-2 come from getOrder(false) and 3-5 from
	/// getOrder(true), each list assumed to hold at most three ids; unfilled slots stay null.
	/// </summary>
	public class Order
	{
		protected string[] m_order;
		
		public Order()
		{
			init();
		}
		
		protected virtual void init()
		{
			m_order = new string[6];
			Player player = Player.getPlayer( UserSerialization.ELocation.Home );
			
			int j = 0;
			List<object> l = player.MechData.getOrder(false);
			foreach (string mechId in l) {
				m_order[j++] = mechId;
			}
			
			j = 3;
			l = player.MechData.getOrder(true);
			foreach (string mechId in l) {
				m_order[j++] = mechId;
			}
		}
		
		/// <summary>
		/// Replaces all six entries with the slot group's order and leaves the rest null; the group
		/// may supply at most six ids.
		/// </summary>
		public void update(PVPSlotGroup slotGroup)
		{
			m_order = new string[6];
			List<string> order = slotGroup.getOrder();
			for (int i = 0; i < order.Count; i++) {
				m_order[i] = order[i];
			}
		}
		
		public string getAt(int index)
		{
			return m_order[index];
		}
	}
	
	public class ChallengeOrder : Order
	{
		public ChallengeOrder() : base()
		{
		}
		
		/// <summary>
		/// Starts from the player's saved order, then puts "-1" in slot 0. With a fixed challenge
		/// Order, the following slots take whatever getMechWithTemplate returns for each template
		/// id, and every later slot is cleared. Example: Order [a, b] gives "-1", inst(a), inst(b),
		/// null, null, null. Without a fixed Order, slots 1-5 keep the saved ids.
		/// </summary>
		protected override void init()
		{
			base.init();
			
			int i = 0;
			
			MetaMap.Challenge challenge = MetaMap.activeChallenge(CombatState.MetaSectorId);
			
			m_order[i++] = "-1";
			
			if (challenge.Order != null) {
				Player player = Player.getPlayer( UserSerialization.ELocation.Home );
				foreach (string mechId in challenge.Order) {
					//get instanceId
					m_order[i++] = player.MechData.getMechWithTemplate(mechId);
				}
				for (; i < m_order.Length; i++) {
					m_order[i] = null;
				}
			}
		}
	}
}
