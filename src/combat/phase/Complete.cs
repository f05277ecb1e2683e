/*
 * Runs the end-of-battle phase. In a stored battle it either shows the victory or defeat splash at
 * once (with high-memory textures) or holds update until CombatComplete.Complete is set; other
 * modes load the world or meta scene and go no further. Once the splash is up, update fades the
 * HUD over HUD_FADE_TIME and lets a tap, click or back press cut the 4-second splash short. It
 * then fades to grey, loads the victory cinematic and its set, parades up to three mechs and
 * builds the reward screen. The reward screen's creation is what done reports, and that moves the
 * instance to the Victory phase with the collected weapons.
 */
using System.Collections.Generic;

using Engine;
using Engine.audio;
using world;
using rendering;
using UnityEngine;
using static ResourceLoader;
using units;
using units.states;
using Platform;


namespace combat.phase {
	public class Complete : Phase {
		
		const float HUD_FADE_TIME = 0.25f;
		List<Weapon> m_weapons;
		GameObject m_completeScreen = null;
		GameObject m_combatEndScreen = null;
		GameObject m_matteScreen = null;
		UIPanel m_panelHUD = null;
		bool m_win = false;
		float m_fadeHUDTimout;
		float m_skipScreenTimeout;
		bool m_isFading;
		/// <summary>
		/// True only for a stored battle; every HUD, skip and reward step in update needs it.
		/// </summary>
		bool m_live = false;
		bool m_mouseDown;
		bool m_touchDown;
		/// <summary>
		/// True while update is held back waiting for CombatComplete.Complete, which happens only
		/// when high-memory textures are off.
		/// </summary>
		bool m_waitForTransactions;
		
		public Complete(bool win, bool totalWin = false) {
			m_win = win;
			m_waitForTransactions = false;
		}
		
		
		public override void init() {
			base.init();
			
			CombatState.PhaseState = CombatState.EPhaseState.NotActive;

			GameObject template = utils.TemplateCache.getTemplate("UI/Prefabs/MattePanel");
			m_matteScreen = (GameObject)GameObject.Instantiate(template);
			UIPanel panel = m_matteScreen.GetComponent<UIPanel>();
			panel.SetAnchor(utils.NGUIUtils.UiCam.transform);
			
			m_matteScreen.SetActive(false);
			
			m_live = false;
			if(CombatState.Mode == CombatState.EMode.Battle) {
				// When state is not stored, the world scene loads at once and m_live stays false,
				// so update never moves past this phase's waiting logic.
				if (!CombatState.shouldStoreState()) {
					// test mode
					LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.World);
					
				} else {
					m_live = true;
					
					if(InitQualitySettings.UseHighMemoryTextures)
					{
						m_waitForTransactions = false;
						loadVictorySplash();
					}
					else
					{
						m_waitForTransactions = true;
						// TUTORIAL_SINGULAR is set to Windows while waiting, and update clears it
						// once CombatComplete.Complete is set.
						utils.NGUIUtils.TUTORIAL_SINGULAR = utils.NGUIUtils.Windows;
					}
					
					m_panelHUD = utils.NGUIUtils.HUD.GetComponent<UIPanel>();
				}
			} else if (CombatState.Mode == CombatState.EMode.Scout)
			{
				FullScreenFade.FadeOut("MetaScene", 0.4f, true);
			} else {
				LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.World);
			}
		}
		
		private void transitionMusic(object data){
				AudioManager.Halt(99);
				AudioManager.Instance.playMusic("victoryLoop");
		}
		
		private void loadVictorySplash()
		{
			// Half a second later, transitionMusic halts the current audio and starts the victory
			// loop, after a win or a loss alike.
			Engine.ProcessManager.instance.addCallback( 0.5f, transitionMusic, null);
			
			if(m_win)
			{
				AudioManager.Instance.queue("victory");
			}
			else
			{
				AudioManager.Instance.queue("defeat");
			}
			
			// Starting the timer at exactly HUD_FADE_TIME lets update recognise the first fade
			// frame by equality and hide the HUD pieces then.
			m_fadeHUDTimout = HUD_FADE_TIME;
			m_skipScreenTimeout = 4f;
			m_combatEndScreen = utils.NGUIUtils.Create("UI/Prefabs/UICombatEndScreen", 1);
			m_combatEndScreen.transform.localPosition = Vector3.back * 50f;
			m_combatEndScreen.GetComponent<CombatEndScreenController>().Initialize(CombatState.TargetUserName, CombatState.instance.DamagePercent, m_win);
			
			// set with root object
			utils.UnityUtils.SetLayer(m_combatEndScreen, m_combatEndScreen.transform.root.gameObject.layer);
			
			Animator pAnimator = m_combatEndScreen.transform.FindChild("3DLogo").GetComponent<Animator>();
			pAnimator.enabled = true;
			pAnimator.Play("VictoryScreenAnimation");
			// The back button only zeroes the skip timer, so it ends the splash the same way a tap
			// does.
			Engine.ProcessManager.setOnBack(onBackButton);
		}
		
		protected virtual bool done() {
			// Becomes true once onCinematicLoaded has created the reward screen; update sets the
			// field back to null after switching phase.
			return (m_completeScreen != null);
		}
		
		
		
		void onFadeToRewards()
		{
			m_matteScreen.SetActive(true);
			
			utils.NGUIUtils.DynamicLayer.SetActive(false);
			utils.NGUIUtils.HUD.SetActive(false);
			
			Hints.Instance.show(false);
			GroupControl.instance.hide();
			CombatUI.Instance.Abilities.SetActive(false);
			
			m_combatEndScreen.SetActive(false);
			
			// set camera options so we have a dark background behind the cinematic
			const float fGREY = 25f/255f;
			// 25/255 is about 0.098 per channel, a near-black grey.
			utils.NGUIUtils.UiCam.clearFlags = CameraClearFlags.SolidColor;
			utils.NGUIUtils.UiCam.backgroundColor = new Color(fGREY,fGREY,fGREY);
				
			// Loading goes through the template cache, and the sequence carries on in
			// onCinematicLoaded once the asset arrives.
			utils.TemplateCache.getTemplate( new LoadData<GameObject>() {
				Url = "Cutscenes/prefabs/VictoryScene",
				onAssetLoaded = onCinematicLoaded
			}
			);
		}
		
		void onCinematicLoaded(GameObject asset, object data)
		{
			utils.NGUIUtils.UiCam.clearFlags = CameraClearFlags.Depth;
			
			if (m_combatEndScreen != null)
				m_combatEndScreen.SetActive(false);
			
			//********* 1. SPAWN THE CINEMATIC ************/
			GameObject cinematicRoot = (GameObject)GameObject.Instantiate(asset, new Vector3(500,0,500),Quaternion.identity);
			
			//******** 2. MECH PARADING **************/
			Vector3[] kMechOffsets = new Vector3[]{
				new Vector3(0f,0f,0f),
				new Vector3(3f,0f,3f),
				new Vector3(-3f,0f,0f)
			};
			
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
		
			// At most three mechs are shown, one for each entry in kMechOffsets, and the loop
			// index picks the offset.
			int mechCount = Mathf.Min(3, CombatState.Mechs.Count);
			
			m_weapons = new List<Weapon>(mechCount);
			float anim_start_time = 0;
			
			for ( int i = 0; i < mechCount; ++i )
			{
				world.Mech mech = CombatState.Mechs[i];
				
				GameObject cinemaMech = units.UnitFactory.createDisplayMech(mech.Template, null, 1f);
				utils.UnityUtils.SetLayer(cinemaMech, utils.NGUIUtils.LAYER_CUTSCENE);
				
				//disable highlight shader
				settings.MechTemplate.switchToReflectiveShader(cinemaMech);
				
				Dictionary<string, settings.ComponentTemplate> loadout = player.getMechLoadout(mech,true,false);
				settings.ComponentTemplate template;
				
				if(loadout.TryGetValue("Custom", out template))
				{
					template.createMesh(cinemaMech, mech, false, false);
				}
				
				// With a tutorial target loadout, each of its weapons is created on every mech but
				// none is added to m_weapons; otherwise the mech's own Weapon slot is created and
				// kept for the Victory phase.
				if (CombatState.TutorialTarget != null && CombatState.TutorialTarget.Loadout != null)
				{
					foreach (string name in CombatState.TutorialTarget.Loadout)
					{
						template = settings.ComponentTemplate.getComponentTemplate(name);
						if(template.Type == "Weapon")
						{
							Weapon.Create(cinemaMech, template.Weapon, template, mech);
						}
					}
				}
				else if(loadout.TryGetValue("Weapon", out template))
				{
					m_weapons.Add(Weapon.Create(cinemaMech, template.Weapon, template, mech));
				}
				
				// Reset localPos, get mech aligned with cinematic root
				int mechId = cinemaMech.GetInstanceID();
				cinemaMech.transform.parent = null;
				cinemaMech.transform.localPosition = Vector3.zero;
				// The mech is placed relative to the cinematic root, which is spawned at
				// (500,0,500); the set is moved by that same amount below, so they line up.
				cinemaMech.transform.position = cinematicRoot.transform.position + kMechOffsets[i];
				cinemaMech.transform.rotation = Quaternion.Euler(0.0f,-180.0f,0.0f);
				
				// play win/deafeat anims
				float anim_delay = 0.1f;
				// A win waits 1.4 s and a loss 0.1 s, plus 0.3 s for each earlier mech; after a
				// win the third mech starts at 1.4 + 0.6 = 2.0 s.
				if (CombatComplete.Win)
					anim_delay = 1.4f;
				
				ProcessManager.instance.addCallback(anim_delay + anim_start_time, onPlayAnim, mechId);
				anim_start_time += 0.3f;
			}
			
			//******** 3. CAMERA FADES OUT **************/
			//cleanup current matte screen
			TweenAlpha fader = m_matteScreen.AddComponent<TweenAlpha>();
			// The matte fades from opaque to clear over 0.5 s after a 1 s delay, and it is
			// destroyed at 1.5 s, just as the fade ends.
			fader.from = 1f;
			fader.to = 0f;
			fader.duration = 0.5f;
			fader.delay = 1f;
			
			GameObject.Destroy(m_matteScreen, 1.5f);
			
			//******** 4. SPAWN THE SET **************/
			utils.NGUIUtils.setToStandardDimensions();
			
			DecalRenderer decaler = Camera.main.GetComponent<DecalRenderer>();
			decaler.enabled = false;
			// The main camera and its decal renderer are turned off so the cinematic's own camera
			// draws the scene.
			Camera.main.enabled = false;
			
			
			UnityEngine.Object kTemplate = utils.TemplateCache.getTemplate("World/Zones/Default/VictoryScene");
			GameObject set = (GameObject)GameObject.Instantiate(kTemplate);
			set.transform.position += new Vector3(500,0,500);
			
			Transform camera = utils.UnityUtils.getTransform(cinematicRoot, "Main Camera");
			// The camera motion starts from the camera's current position, aimed at a point 20
			// units ahead of it.
			CameraMoveSin cameraMove = camera.gameObject.AddComponent<CameraMoveSin>();
			cameraMove.InitialPos = camera.transform.position;
			cameraMove.InitialTargetPos = camera.transform.position + camera.transform.forward * 20f;
			
			
			//******** 5. CINEMATIC REWARDS FADE ******/
			m_completeScreen = utils.NGUIUtils.Create("UI/Prefabs/UIRewardScreen", 1);
			
			// Creating m_completeScreen here makes done true on the next update.
			UI.RewardScreen.RewardScreenController.setCombatRewards(m_completeScreen);
		}
		
		
		void onPlayAnim(object data)
		{
			// we need to delay setting anims or else we'll crash the game
			// because they're set as inactive in the object cleanup
			if (StateDispatcher.instance.OnSetAnimation != null)
			{
				// data is the mech instance id given to addCallback in onCinematicLoaded; after a
				// win it plays Chosen and then Selected, and after a loss it plays Damaged.
				int id = (int)data;
				
				if (CombatComplete.Win)
				{
					StateDispatcher.instance.OnSetAnimation(id, MechAnimController.EMode.Chosen,
						true, true);
					
					StateDispatcher.instance.OnSetAnimation(id, MechAnimController.EMode.Selected,
						true, false);
				}
				else
				{
					StateDispatcher.instance.OnSetAnimation(id, MechAnimController.EMode.Damaged,
						true);
				}
			}
		}
		
		
		protected virtual void startFade() {
			// Fades to a dark grey of 0.125 per channel and calls onFadeToRewards when the fade is
			// done.
			FullScreenFade.FadeOut(onFadeToRewards, 0.4f, new Color(0.125f, 0.125f, 0.125f), false);
		}
		
		public override void dispose() {
			
			// Force stop recording when hitting the back button
			if (CombatState.isTestingDefences())
			{
				RecordVideoManager.Plugin.stopRecording();
			}

			m_completeScreen = null;
			m_matteScreen = null;
			m_panelHUD = null;
			
			base.dispose();
		}
		
		
		/// <summary>
		/// A tap is any touch in its Began phase this frame; a click is a button release after a
		/// press this method has already seen, so a release whose press came before this phase does
		/// not count.
		/// </summary>
		bool getLocalInputDown()
		{
			// Check if we should skip the screen
			if (Input.touchCount > 0)
			{
				// Only one finger should ever be in use at any given time
				Touch[] touches = Input.touches;
				foreach (var touch in touches)
				{
					if (touch.phase == TouchPhase.Began)
					{
						return true;
					}
				}
			}
			
			if (Input.GetMouseButtonUp(0) && m_mouseDown)
			{
				m_mouseDown = false;
				return true;
			}
			else
			{
				if (Input.GetMouseButtonDown( 0 ))
				{
					m_mouseDown = true;
				}
			}
			
			return false;
		}
		
		
		public override void update (float time, CombatInstance instance)
		{
			base.update (time, instance);
			
			if ( m_waitForTransactions )
			{
				if (CombatComplete.Complete)
				{
					utils.NGUIUtils.TUTORIAL_SINGULAR = null;
					m_waitForTransactions = false;
					loadVictorySplash();
				}
				else
				{
					return;
				}
			}
			
			var localInput = getLocalInputDown();
			// touch up before touching the screen means we want to ignore the next input event
			if (localInput && !m_touchDown) m_touchDown = true;
			if (m_touchDown && !localInput) m_touchDown = false;
			
			if (m_live)
			{
				if (m_fadeHUDTimout > 0) {
					// This equality holds only on the first fade frame, before any time is taken
					// off, so the HUD objects are turned off just once.
					if (m_fadeHUDTimout == HUD_FADE_TIME) {
						CombatUI.Instance.Abilities.SetActive(false);

						Hints.Instance.show(false);
						utils.NGUIUtils.DynamicLayer.SetActive(false);
						m_panelHUD.gameObject.SetActive(false);
					}
					m_fadeHUDTimout -= time;
					// Example: after 0.1 s of the 0.25, 0.15 remains and alpha is 0.6; Max keeps
					// the last step from going below 0.
					float percent = m_fadeHUDTimout / HUD_FADE_TIME;
					percent = Mathf.Max(percent, 0f);
					
					m_panelHUD.alpha = percent;
				}
				
				if (m_skipScreenTimeout > 0f)
				{
					// A tap zeroes the timer, and subtracting this frame's time takes it below
					// zero, so the next update takes the fade branch.
					if (localInput)
					{
						AudioManager.Instance.queue("skipVictoryScreen");
						m_skipScreenTimeout = 0;
					}
					m_skipScreenTimeout -= time;
				}
				else if (!m_isFading)
				{
					// m_isFading makes sure the end screen is skipped and the fade is started only
					// once.
					m_isFading = true;
					m_combatEndScreen.GetComponent<CombatEndScreenController>().Skip();
					startFade();
				}
				
				if (done()) {
					// m_weapons holds the weapons created from each mech's own loadout in
					// onCinematicLoaded.
					instance.setPhase(new Victory(m_weapons));
					m_completeScreen = null;
				}
			}
		}
		
		void onBackButton(object data) 
		{
			m_skipScreenTimeout = 0;
		}
	
	}
}
