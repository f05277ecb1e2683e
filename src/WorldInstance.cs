/*
 * Runs the home-base scene. At startup it initialises the world subsystems and loads the saved
 * meta, player and world data, keeping the component disabled and rendering paused until the
 * asynchronous scene loader reports completion. Loading runs Start, createExistingPlayerWorld,
 * onExistingWorldCreated, worldLoadComplete and onLoadComplete in turn, each started by the
 * previous step's callback. After that, Update drives input, layers, camera, HUD and meta scripts
 * every frame. setStartingLayer picks one tutorial, prompt, popup or idle layer and is re-run as
 * screens close, while enterScreen and exitScreen share the m_screenOpen and m_exiting flags that
 * gate every HUD action.
 */
using Engine;
using Engine.audio;
using loading;
using net;
using Platform;
using rendering;
using settings;
using System;
using System.Collections.Generic;
using System.Text;
using UI;
using UnityEngine;
using units;
using utils;
using world.alliance;
using world.ui;
using world.ui.bubble;
using world.tutorial;
using world;
using zonewar;
using combat.replay;
using metaMap;
using combat;
using units.states;
using units.states.structure;
using tutorial;

/// <summary>
/// The static openBuildMenu and enterMeta find a GameObject named "Instance" and send messages to
/// it, so this component must sit on that object for OnBuildMenu and OnAttack to be reached.
/// </summary>
public class WorldInstance : MonoBehaviour
{
	private const float SCRIPT_RUN_TIMEOUT = 10f;

	/// <summary>
	/// Static so other classes can reach it through the LayerManager property. Start replaces it
	/// and OnDestroy sets it to null, and the screen-closed callbacks test it for null to tell
	/// whether the scene has already been torn down.
	/// </summary>
	private static LayerManager m_layerManager;
	/// <summary>
	/// Static, so it keeps its value across later loads of this scene in the same process.
	/// setStartingLayer clears it at the end of its first run, which limits the promotion popup
	/// branch to that first run.
	/// </summary>
	private static bool m_fistTimeStartup = true;

	private PlayerHud mHud;
	private FPSUI m_fps;

	private Notif m_metaNotif;
	private Notif m_storeNotif;
	private SocialNotifs m_socialNotifs;
	private PromoAccess m_promoAccess;
	private Tip m_tip;
	private ObjectivesUI m_objectivesUI;
	private CommandRankButton m_commandRankButton;

	/// <summary>
	/// Position of the widest building seen while the world was created. onLoadComplete starts the
	/// camera here. It stays at Vector3.zero if no created object had a collider.
	/// </summary>
	private Vector3	m_startingPosition;
	/// <summary>
	/// Element 0 is always m_hud. onMenuButton and onMechRepaired read its activeSelf as "the HUD
	/// is currently shown".
	/// </summary>
	private GameObject[] m_hudElements;
	private GameObject m_hud;

	private TutorialClickHandler m_tutorialClickHandler;

	private UpgradeManager m_upgradeManager;
	private StructureModifierManager m_structureModifierManager;

	private string DEBUG_SCRIPTS;
	/// <summary>
	/// Largest collider width on the x axis seen so far. onObjectCreated only moves
	/// m_startingPosition when a strictly larger width appears, so a tie keeps the first object.
	/// </summary>
	private float m_largestBuilding = 0f;
	/// <summary>
	/// Set by leaveWorld and never cleared in this class. Once set, it blocks attack, build,
	/// social, settings, log, rank-upgrade actions and meta script updates for the rest of the
	/// scene.
	/// </summary>
	private bool m_exiting = false;
	/// <summary>
	/// True from a successful enterScreen until exitScreen, so a second unforced enterScreen
	/// returns false instead of opening another screen.
	/// </summary>
	private bool m_screenOpen = false;

	public static LayerManager LayerManager { get { return m_layerManager; } }

	public static void openBuildMenu(ObjectTemplate focusObject)
	{
		// SendMessage calls OnBuildMenu by name on the components of the found object. If no
		// object named "Instance" exists, Find returns null and the call throws.
		GameObject go = GameObject.Find("Instance");
		go.SendMessage("OnBuildMenu", focusObject);
	}

	public static void enterMeta()
	{
		// Reaches OnAttack through SendMessage, passing the HUD root as the button argument, so
		// opening the map or attack follows the same checks as pressing the attack button.
		GameObject go = GameObject.Find("Instance");
		go.SendMessage("OnAttack", NGUIUtils.HUD);
	}

	private void Awake()
	{
		NGUIUtils.Awake();
	}

	private void Start()
	{
		GPUSkinManager.Initialize();

		WorldDispatcher.Init();
		WorldGrid.Init();
		WorldInput.Init();
		WallManager.Init(UserSerialization.ELocation.Home);
		TerrainGridTexture.Init();
		Hints.Init();
		BeamManager.Init();

		NGUIUtils.SceneInit();
		UnityUtils.SceneInit();
		TimeUtils.Reset();

		// Marks the process as loading until worldLoadComplete sets this back to false.
		ProcessManager.Loading = true;
		base.useGUILayout = false;

		GameObject popup = GameObject.Find("Popup List");
		GameObject tipDisplay = NGUIUtils.Windows.getTransform("Tips").gameObject;

		m_hud = GameObject.Find("HUD");

		// The HUD root, the popup list and the tips window are shown and hidden together by
		// enableHUD.
		m_hudElements = new GameObject[] { m_hud, popup, tipDisplay };

		Transform t = m_hud.getTransform("Label Tips");
		m_tip = new Tip(t.gameObject);

		UnityUtils.convertStrings(m_hud);

		m_layerManager = new LayerManager();
		m_upgradeManager = new UpgradeManager();

		GameObject buttonObj = GameObject.Find("Button Attack");
		Transform notifTransform = buttonObj.getTransform("Badge");
		// The attack button badge shows "!" or nothing, depending on what updateMetaNotif finds in
		// the meta data.
		m_metaNotif = new Notif(notifTransform.gameObject, 0, "orbNotif");

		buttonObj = GameObject.Find("Button Shop");
		notifTransform = buttonObj.getTransform("Badge");
		m_storeNotif = new Notif(notifTransform.gameObject, 0, "notif");

		m_promoAccess = new PromoAccess();

		NGUIUtils.setTarget(popup, gameObject);

		NGUIUtils.setClick(m_hud, "Button Settings", new EventDelegate.Callback(onSettingsClicked));
		NGUIUtils.setClick(m_hud, "CommandRank Button", new EventDelegate.Callback(onCommandRankClicked));
		NGUIUtils.setClick(m_hud, "Button Rigs", new EventDelegate.Callback(onButtonRigsClicked));
		NGUIUtils.setClick(m_hud, "Button Alliance", new EventDelegate.Callback(onAllianceClicked));
		NGUIUtils.setClick(m_hud, "Button Leaderboards", new EventDelegate.Callback(onLeaderboardsClicked));

		TutorialSequences.worldInit();

		Transform demoButton = m_hud.getTransform("Button Demo");
		demoButton.gameObject.SetActive(false);
		m_hud.getTransform("Label Demo").gameObject.SetActive(false);

		UIDispatcher.Instance.OnShowHud += new UIDispatcher.onCallback(onShowHUD);
		UIDispatcher.Instance.OnHideHud += new UIDispatcher.onCallback(onHideHUD);
		UIDispatcher.Instance.OnDisplayAlliance += new UIDispatcher.onArgCallback(onAlliance);
		UIDispatcher.Instance.OnDisplayPromo += new UIDispatcher.onArgCallback(onDisplayPromo);
		UIDispatcher.Instance.OnOpenMechbay += new UIDispatcher.onCallback(onButtonRigsClicked);
		UIDispatcher.Instance.OnRestartLayers += new UIDispatcher.onCallback(onRestartLayers);
		WorldDispatcher.instance.OnSetStartingLayer += new WorldDispatcher.onCallback(setStartingLayer);
		WorldDispatcher.instance.OnInvalidLocation += new WorldDispatcher.onCallback(onInvalidLocation);
		WorldDispatcher.instance.OnValidLocation += new WorldDispatcher.onCallback(onValidLocation);
		WorldDispatcher.instance.OnLeaveWorld += new WorldDispatcher.onCallback(onLeaveWorld);
		WorldDispatcher.instance.OnCommandRankUpdated += new WorldDispatcher.onCallback(onCommandRankUpdated);
		WorldDispatcher.instance.OnInboxUpdated += new WorldDispatcher.onCallback(onInboxUpdated);
		// This handler is attached only for the load. worldLoadComplete removes it, so only
		// objects built from the saved world decide m_startingPosition.
		UnitFactory.OnObjectCreated += new UnitFactory.onObjectCreated(onObjectCreated);

		if (!SplashScreenController.ACTIVE)
		{
			NGUIUtils.UiCam.enabled = false;
		}

		// Disabling the component stops Update and LateUpdate until onLoadComplete sets enabled
		// back to true. Update calls into mHud and m_structureModifierManager, which only exist
		// after worldLoadComplete.
		enabled = false;
		UnityUtils.pauseRendering(true);

		// Creating the world is asynchronous. Start returns before the world exists, and the
		// remaining setup continues in onExistingWorldCreated.
		object worldBlob = UserSerialization.GetWorldBlob(UserSerialization.ELocation.Home);
		createExistingPlayerWorld(worldBlob);

		Alliance.readPlayerAlliance(null);
		

        ChatSystem.AllianceChatAdapter.Init(false);

		CombatState.Location = 0;

		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		// If the chat controller is already configured for the player's current alliance, a plain
		// connect is enough. Otherwise the new alliance id is stored first and a reconnect is made
		// so the chat follows the change.
		if (string.Equals(daltezo.chat.ChatController.Instance.ChatConfig.AllianceId, player.Alliance))
		{
            daltezo.chat.ChatController.Instance.Connect();
		}
		else
		{
            daltezo.chat.ChatController.Instance.ChatConfig.AllianceId = player.Alliance;
            daltezo.chat.ChatController.Instance.Reconnect();
		}

		// The platform menu key opens settings only while the HUD is visible (see onMenuButton).
		// The back key gets the default handler.
		ProcessManager.onMenu = new ProcessManager.Callback(onMenuButton);
		ProcessManager.setOnBack(new ProcessManager.Callback(ProcessManager.DefaultOnBack));
	}

    private void onChatLog(object _msg)
	{
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			AudioManager.Instance.checkMusic("baseMusic");
		}
	}

	private void worldLoadComplete()
	{
		// Runs from onExistingWorldCreated once the saved world is in place. It creates the
		// HUD-related objects that Update and OnDestroy rely on.
		mHud = new PlayerHud(null, true, true);
		m_fps = new FPSUI();
		ProcessManager.Loading = false;

		Transform t = m_hud.getTransform("Objective");
		m_objectivesUI = new ObjectivesUI(t.gameObject);

		m_commandRankButton = new CommandRankButton();

		m_structureModifierManager = new StructureModifierManager();

		// Creates m_socialNotifs from the inbox for the first time. OnDestroy only runs its second
		// half of teardown when this object exists.
		onInboxUpdated();

		// The world objects have all been created at this point, so the widest-building search for
		// the camera start is finished.
		UnitFactory.OnObjectCreated -= new UnitFactory.onObjectCreated(onObjectCreated);

		updateAttackButton();
		updateBuildMenuButton();
		updateHangarButton();

		PlayerInfoUI.updateAllianceButtons();

		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		// The player belongs to an alliance, but its data has not arrived yet. onAllianceChanged
		// refreshes the alliance buttons once it arrives and then removes itself.
		if (!String.IsNullOrEmpty(player.Alliance) && Alliance.PlayerAlliance == null)
		{
			Alliance.onAllianceChanged += new Alliance.OnAllianceChanged(onAllianceChanged);
		}

		updateStoreNotif();
		updateWallButton();

		// The handler is attached before OnSceneCreated is raised, so a load completion reported
		// in response to that event still reaches onLoadComplete.
		AsyncSceneLoader.OnLoadComplete += new loading.AsyncSceneLoader.onEvent(onLoadComplete);
		AsyncSceneLoader.OnSceneCreated.Invoke();

		ZoneWarManager.Init(null);
	}

	private void onRestartLayers()
	{
		setStartingLayer();
	}

	/// <summary>
	/// Works as a priority chain: only the first matching branch runs. Branches that open a prompt
	/// or popup hand onPopupFinished or a lambda as the callback. That callback raises
	/// OnSetStartingLayer, which is bound to this method, so the chain is checked again after each
	/// popup until it reaches the idle branch.
	/// </summary>
	private void setStartingLayer()
	{
		// Clears every layer first, so only the one chosen below is active.
		m_layerManager.removeAll();
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		String buildModalLevelUp = null;
		Mech mModalLevelUp = null;
		String mech = null;

		if (player.TutorialData.hasPending((int)MainTutorialSeq.OPENING_INVASION))
		{
			m_layerManager.addLayer(new OpeningCine());
		}
		else if (!player.TutorialData.isDone((int)MainTutorialSeq.BUILD_MENU))
		{
			TutorialSequences.SequenceTemplate seq = TutorialSequences.getSequence("BuildMenuUnlocked");
			seq.execute();
		}
		else if (GameCenterManager.shouldShowOverwritePrompt(player))
	   {
			// The prompt's callback raises OnSetStartingLayer again, so the rest of the chain is
			// evaluated once the prompt has been answered.
			GameCenterManager.showOverwritePrompt(() => WorldDispatcher.instance.OnSetStartingLayer.Invoke());
		}
		else if (PlayGameServicesManager.shouldShowOverwritePrompt(player))
		{
			PlayGameServicesManager.showOverwritePrompt(() => WorldDispatcher.instance.OnSetStartingLayer.Invoke());
		}
		else if (player.TutorialData.hasPending((int)MainTutorialSeq.META_UNLOCKED))
		{
			MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
			// Resets the meta data entry for this sequence before starting its tutorial. The first
			// and second win branches follow the same pattern but share one sequence name.
			metaData.reset((int)MainTutorialSeq.META_UNLOCKED);
			TutorialSequences.SequenceTemplate seq = TutorialSequences.getSequence("metaUnlocked");
			seq.execute();
		}
		else if (player.TutorialData.hasPending((int)MainTutorialSeq.META_FIRST_WIN))
		{
			MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
			metaData.reset((int)MainTutorialSeq.META_FIRST_WIN);
			TutorialSequences.SequenceTemplate seq = TutorialSequences.getSequence("metaFirstWinFromWorld");
			seq.execute();
		}
		else if (player.TutorialData.hasPending((int)MainTutorialSeq.META_SECOND_WIN))
		{
			MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
			metaData.reset((int)MainTutorialSeq.META_SECOND_WIN);
			TutorialSequences.SequenceTemplate seq = TutorialSequences.getSequence("metaFirstWinFromWorld");
			seq.execute();
		}
		else if (player.TutorialData.hasPending((int)MainTutorialSeq.FIRST_INVASION))
		{
			TutorialSequences.SequenceTemplate seq = TutorialSequences.getSequence("firstInvasion");
			seq.execute((int)MainTutorialSeq.FIRST_INVASION);
		}
		else if (Tutorial.shouldShowCommandRankUpgradeIntro())
		{
			LayerManager.Current.removeAll();
			int newRank = 3;
			TutorialSequences.SequenceTemplate seq = TutorialSequences.getTutorialBattleCompleteSequence(newRank);
			seq.execute((int)MainTutorialSeq.RANK_UPGRADE_2);
		}
		else if (player.Gifts.anyPending(true))
		{
			showPendingGift();
		}
		else if (Tutorial.shouldShowHangarUpgradeIntro(ref mech, false))
		{
			TutorialSequences.SequenceTemplate seq = TutorialSequences.getSequence(mech);
			seq.execute();
		}
		else if (m_fistTimeStartup
			&& player.CommandRank >= 3
			&& player.TutorialData.isDone((int)MainTutorialSeq.META_SECOND_WIN)
			&& PromoManager.getNextPromotionWithPopup(false) != null)
		{
			world.ui.PromoIntroController.Create(PromoManager.getNextPromotionWithPopup(false)
											, new System.Action(onPopupFinished));
		}
		else if (RateGameData.ShowScreen)
		{
			player.RateGame.rateGame(new System.Action(onPopupFinished));
		}
		else if (GameCenterManager.shouldShowLinkPrompt(player))
		{
			GameCenterManager.showLinkPrompt();
		}
		else if (PlayGameServicesManager.shouldShowLinkPrompt(player))
		{
			PlayGameServicesManager.showLinkPrompt();
		}
		else if (player.PendingInventory != null)
		{
			FreeItemController.Create(player.PendingInventory);
		}
		else if (ZoneWarCombatState.OpenScreen)
		{
			ZoneWarCombatState.OpenScreen = false;
			ZoneWarScreenController.Create();
		}
		else if ((mModalLevelUp = MechLevelupController.Show()) != null)
		{
			MechLevelupController.Create(mModalLevelUp);
		}        
		else if ((buildModalLevelUp = MechProgressController.Show()) != null)
		{
			MechProgressController.Create(buildModalLevelUp);
		}
		else
		{
			// Fallback when nothing is pending. It refreshes tutorial bubbles, may start the
			// generic base tutorial, and leaves the player on an Idle layer.
			world.ui.bubble.BubbleManager.Instance.updateTutorials();

			if (TutorialSequences.genericBaseTutorialValid())
			{
				TutorialSequences.startGenericBaseTutorial();
			}

			Idle idle = new Idle();
			m_layerManager.addLayer(idle);
		}

		// Cleared after the first call in any branch, so later calls in this process skip the
		// promotion branch.
		m_fistTimeStartup = false;
	}

	private void onPopupFinished()
	{
		WorldDispatcher.instance.OnSetStartingLayer.Invoke();
	}

	/// <summary>
	/// Meta and player data are loaded before Creator.create, because the creation callback and
	/// worldLoadComplete read the home Player.
	/// </summary>
	private void createExistingPlayerWorld(object worldBlob)
	{
		UserSerialization.ELocation location = UserSerialization.ELocation.Home;

		object metaBlob = UserSerialization.GetMetaBlob(location);
		MetaData.load(metaBlob, location);

		object playerBlob = UserSerialization.GetPlayerBlob(location);
		Player.load(playerBlob, location);

		Creator.create(CYTATEC.instance.getUserId(), location, new Creator.OnEvent(onExistingWorldCreated), worldBlob, this);
	}

	private void onExistingWorldCreated(object worldBlob)
	{
		WorldSerializer.load(worldBlob, UserSerialization.ELocation.Home, true);

		Player player = Player.getPlayer(UserSerialization.ELocation.Home);

		// A dirty transaction list means there are prizes to award. The server is updated with the
		// current resources, tier points, tutorial state and rating. The transactions are then
		// saved once the timers have been refreshed below.
		bool awardprizes = player.Transactions.dirty();

		if (awardprizes)
		{
			rpc.User.update_from_inbox(null, TimeUtils.getServerTime(), player.resources(), player.Tier.Points, player.TutorialData.save(), player.Rating);		
		}

		updateMetaNotif();
		// updateMetaNotif runs once now and again on every OnUpdateNotif. OnDestroy removes this
		// subscription.
		UIDispatcher.Instance.OnUpdateNotif += new UIDispatcher.onCallback(updateMetaNotif);
		player.Boosts.updateTimers();
		player.PowersData.updateTimers();

		if (awardprizes)
		{
			player.Transactions.save();
		}

		worldLoadComplete();
	}

	private void onLoadComplete()
	{
		// One-shot handler: it removes itself before finishing the load, so a later completion
		// event does not run the scene start twice.
		AsyncSceneLoader.OnLoadComplete -= new loading.AsyncSceneLoader.onEvent(onLoadComplete);
		AsyncSceneLoader.loadComplete(CYTATEC.instance.getUserId());

		TitleInstance.complete();

		Resources.UnloadUnusedAssets();

		AudioManager.Instance.playMusic("baseMusic");

		// Undoes the pause, the hidden UI camera and the disabled component from Start. From here
		// on, Update runs every frame.
		UnityUtils.pauseRendering(false);
		NGUIUtils.UiCam.enabled = true;
		enabled = true;

		BubbleManager.Init();

		WorldDispatcher.instance.OnNewItemsUpdated += new WorldDispatcher.onCallback(updateStoreNotif);
		WorldDispatcher.instance.OnUpgradeRank += new WorldDispatcher.onCallback(onUpgradeRank);

		WorldCamera.Init();
		WorldCamera.instance.AdditionalHeight = 12f;
		WorldCamera.instance.setPosition(m_startingPosition);

		if (PlayerPrefs.HasKey("url"))
		{
			String url = PlayerPrefs.GetString("url");
			// Takes the text after the last '/'. For "a/b/XYZ" that is "XYZ". A value with no '/'
			// gives LastIndexOf -1 plus 1, which is 0, so the whole string is used. The key is
			// deleted so the replay plays only once.
			String code = url.Substring(url.LastIndexOf('/') + 1);
			PlayerPrefs.DeleteKey("url");

			// When a replay starts, setStartingLayer and addDefenseRewards are both skipped for
			// this load.
			Replay.play(code, -1, "url");	
        }
		else
		{
			setStartingLayer();
			addDefenseRewards();
		}

		// The repair listener is attached only while the first-repair tutorial is unfinished.
		// OnDestroy removes it either way.
		if (!Player.getPlayer(UserSerialization.ELocation.Home).TutorialData.isDone((int)MainTutorialSeq.REPAIR_FIRST_MECH))
		{
			WorldDispatcher.instance.OnMechRepaired += new WorldDispatcher.onDataCallback(onMechRepaired);
		}

		m_tutorialClickHandler = new TutorialClickHandler();

		FullScreenFade.FadeIn(0.4f, 0.2f, true, false);

		Achievements.report();

		PurchaseManager.init(null);

        showChat();
        updateStoreNotif();
	}

	private void OnDestroy()
	{
		// When the application is quitting, the teardown below is skipped entirely.
		if (ProcessManager.ApplicationQuitting)
		{
			return;
		}

		AudioManager.Halt();

		MetaMapScript.Dispose();

        ChatSystem.AllianceChatAdapter.Dispose();
        

		// Setting the static field to null is what the screen-closed callbacks check, so they stop
		// calling setStartingLayer after this point.
		m_layerManager.dispose();
		m_layerManager = null;

		m_upgradeManager.dispose();
		m_upgradeManager = null;

		if (m_structureModifierManager != null)
		{
			m_structureModifierManager.dispose();
		}
		m_structureModifierManager = null;

		if (m_commandRankButton != null)
		{
			m_commandRankButton.dispose();
		}
		m_commandRankButton = null;

		TimeUtils.Reset();
		DecalManager.Reset();

		// Everything after this line runs only when m_socialNotifs exists, which onInboxUpdated
		// ensures once worldLoadComplete has run.
		if (m_socialNotifs == null) return;

		m_socialNotifs.dispose();
		m_socialNotifs = null;

		m_promoAccess.dispose();
		m_promoAccess = null;

		m_tutorialClickHandler.dispose();
		m_tutorialClickHandler = null;

		BubbleManager.Dispose();

		ObjectManager.instance.deinit();
		mHud.dispose();
		PlayerStats.ResourceUI = null;

		m_metaNotif.dispose();
		m_metaNotif = null;

		m_storeNotif.dispose();
		m_storeNotif = null;

		m_tip.dispose();
		m_tip = null;

		m_objectivesUI.dispose();
		m_objectivesUI = null;

		Hints.Dispose();

		m_hud = null;

		UIDispatcher.Instance.OnShowHud -= new UIDispatcher.onCallback(onShowHUD);
		UIDispatcher.Instance.OnHideHud -= new UIDispatcher.onCallback(onHideHUD);
		UIDispatcher.Instance.OnDisplayAlliance -= new UIDispatcher.onArgCallback(onAlliance);
		UIDispatcher.Instance.OnUpdateNotif -= new UIDispatcher.onCallback(updateMetaNotif);
		UIDispatcher.Instance.OnDisplayPromo -= new UIDispatcher.onArgCallback(onDisplayPromo);
		UIDispatcher.Instance.OnOpenMechbay -= new UIDispatcher.onCallback(onButtonRigsClicked);
		UIDispatcher.Instance.OnRestartLayers -= new UIDispatcher.onCallback(onRestartLayers);
		WorldDispatcher.instance.OnMechRepaired -= new WorldDispatcher.onDataCallback(onMechRepaired);
		WorldDispatcher.instance.OnSetStartingLayer -= new WorldDispatcher.onCallback(setStartingLayer);
		WorldDispatcher.instance.OnInvalidLocation -= new WorldDispatcher.onCallback(onInvalidLocation);
		WorldDispatcher.instance.OnValidLocation -= new WorldDispatcher.onCallback(onValidLocation);
		WorldDispatcher.instance.OnNewItemsUpdated -= new WorldDispatcher.onCallback(updateStoreNotif);
		WorldDispatcher.instance.OnUpgradeRank -= new WorldDispatcher.onCallback(onUpgradeRank);
		WorldDispatcher.instance.OnLeaveWorld -= new WorldDispatcher.onCallback(onLeaveWorld);
		WorldDispatcher.instance.OnCommandRankUpdated -= new WorldDispatcher.onCallback(onCommandRankUpdated);
		WorldDispatcher.instance.OnInboxUpdated -= new WorldDispatcher.onCallback(onInboxUpdated);
		Alliance.onAllianceChanged -= new Alliance.OnAllianceChanged(onAllianceChanged);
		NGUIUtils.Dispose();
		UnityUtils.SceneDispose();

		WallManager.Dispose();
		WorldInput.Dispose();
		WorldCamera.Dispose();
		WorldGrid.Dispose();

		BeamManager.Dispose();

		WorldDispatcher.Dispose();
		TerrainGridTexture.Dispose();

		ProcessManager.onMenu = null;
		ProcessManager.setOnBack(null);

		MemoryManager.ReleaseSceneAssets();
	}

	private void Update()
	{
		// A single scaled time value from GlobalTime is passed to every subsystem, so they all
		// advance by the same step in a frame.
		float time = GlobalTime.Instance.update(Time.deltaTime);

		FPS.update(time);

		// Runs before the layers update, so a setStartingLayer triggered by a closed info screen
		// takes effect in the same frame.
		updateTutorial();

		WorldInput.instance.update(time);

		m_layerManager.update(time);
		m_upgradeManager.update(time);
		m_structureModifierManager.update(time);
		WorldCamera.instance.update(time);

		updateMetaScripts(time);

        mHud.update(time);
        m_promoAccess.update(time);
        Player.getPlayer(UserSerialization.ELocation.Home).Objectives.update(time);

		BubbleManager.Instance.update(time);

		ZoneWarManager.Update(time);

		NetworkLossLayer.Update(time);
	}

	private void LateUpdate()
	{
		GPUSkinManager.LateUpdate();
	}

	private void leaveWorld()
	{
		// From now on, OnAttack, OnBuildMenu, OnSocial, the settings and rank upgrade actions, and
		// the meta scripts all do nothing.
		m_exiting = true;
        daltezo.chat.ChatLogger.OnChatLog -= new daltezo.chat.ChatLogger.ChatLog(onChatLog);

		if (!String.IsNullOrEmpty("support01"))
		{
			// Records for combat whether a "support01" building exists and is not under
			// construction.
			CombatState.HasPowerBuilding = utils.UpgradeUtils.HasTemplateBuild("support01") && !utils.UpgradeUtils.IsCurrentlyBuilding("support01");
			// Boxed 0 so it unboxes to int below when no support queue handler is attached. A
			// handler fills it through the ref argument, and the (int) cast requires it to still
			// hold an int.
			object boostQueue = 0;
			if (StateDispatcher.instance != null && StateDispatcher.instance.OnGetSupportQueue != null)
			{
				StateDispatcher.instance.OnGetSupportQueue.Invoke(0, ref boostQueue);
			}
		
			CombatState.PowerQueueSize = (int)boostQueue;
		}

		WorldDispatcher.leavingWorld();
		// Saves user data after the world dispatcher has been told the world is being left.
		UserSerialization.save();

		WorldCamera.instance.AdditionalLift = 20f;
	}

    private void onLeaveWorld()
    {
	    leaveWorld();
    }

    private void onCommandRankUpdated()
    {
	    updateMetaNotif();
    }

    private void OnAttack(GameObject button)
    {
		if (!m_exiting && enabled)
		{
			CombatState.TutorialTarget = null;

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			// With no initial tutorial target left, the player goes straight to the meta map
			// scene. Otherwise, the attack becomes the next tutorial battle after the mech checks
			// below.
			if (loadIntoMetaMap())
			{
				leaveWorld();

				FullScreenFade.FadeOut("MetaScene2", 0.4f);
			}
			else
			{
				player.updateRepairs();

				// Repairs are brought up to date first, so the count reflects mechs that have just
				// finished repairing.
				int mechCount = player.MechData.getAvailableMechs(false, false).Count;
				if (mechCount == 0)
				{
					// With no mechs available, the player is shown a notice and the camera pans to
					// the hangar.
					LayerManager.Current.removeAll();
					LayerManager.Current.addLayer(new PopupLayer(Localizer.lookup("notices:illegalAttack_mechsDead"), PopupLayer.EType.Ok));

					GameObject structure = ObjectManager.instance.getObject("hangar01", false);
					LayerManager.Current.addLayer(new TutorialPanToStructure(structure));
				}
				else
				{
					// Check if damaged.
					float health = player.MechData.getTotalHealthPercent();
					// Total health below 75% asks before attacking. For example, 0.6 shows the
					// Yes/No repair popup, and 0.8 leaves the world at once.
					if (health < 0.75f)
					{
						PopupLayer damaged = new PopupLayer(Localizer.lookup("notices", "tutorialAttack_mechsDamaged"), PopupLayer.EType.YesNo, new PopupLayer.onResult(onDamagedMechQuery));
						damaged.Header = Localizer.lookup("notices", "tutorialAttack_mechsDamagedHeader");
                        damaged.Icon = "ic_Repair";
						LayerManager.Current.addLayer(damaged);
					}
					else
					{
						leaveWorld();

						setupTutorialBattle();
					}
				}
			}
		}
    }

	private void onDamagedMechQuery(PopupLayer.EResult result, object data)
	{
		// Yes shows the hangar and its repair action. No attacks anyway, the same way the healthy
		// branch does.
		if (result == PopupLayer.EResult.Yes)
		{
			GameObject structure = ObjectManager.instance.getObject("hangar01", true);
			LayerManager.Current.addLayer(new ShowMe(structure, null, "ui:repairMechs"));
		}
		else
		{
			leaveWorld();

			setupTutorialBattle();
		}
	}

    private void OnSocial()
	{
		if (!m_exiting)
		{
			bool wallMenu = ContextMenuController.isMenuOpen(typeof(WallPaintingContextMenu));

			WorldDispatcher.onScreenOpened();
			WorldDispatcher.idleEnded();

			// The wall handling runs only when the wall painting menu is not already open.
			if (!wallMenu)
			{
				MainHullContextMenu.handleWalls();
			}
		}
    }

	private void OnLog()
	{
		// The inbox opens only when no other screen is open and the player is not leaving the
		// world. Closing it runs onLogClosed.
		if (enterScreen())
		{
			InboxController.Create(m_socialNotifs, new System.Action(onLogClosed));    
		}
	}

	private void onLogClosed()
	{
		exitScreen();
		// The inbox may have changed while it was open, so the notifications are rebuilt from it.
		onInboxUpdated();
	}

	private void onInboxUpdated()
	{
		// Disposes the previous notifications before replacing them, so only one SocialNotifs
		// exists at a time.
		if (m_socialNotifs != null)
		{
			m_socialNotifs.dispose();
		}

		m_socialNotifs = new SocialNotifs(UserSerialization.InboxData);
	}

    private void OnBuildMenu(ObjectTemplate focusObject)
    {
		if (!m_exiting && enabled)
		{
			UI.UIDispatcher.onHideTextBoxes();
			// Hiding the HUD also claims the screen through enterScreen. OnMainScreenClosed
			// restores it when the store closes.
			enableHUD(false);

			StoreController.CreateStore(new StoreController.OnEvent(OnMainScreenClosed), focusObject);
		}
    }

    private void OnShop()
    {
	    OnBuildMenu(null);
    }

	private void onObjectCreated(GameObject obj)
	{
		// Objects without a collider are ignored. With widths 4, then 6, then 6, the camera starts
		// at the first 6-wide object.
		if (obj.collider != null)
		{
			if (obj.collider.bounds.size.x > m_largestBuilding)
			{
				m_largestBuilding = obj.collider.bounds.size.x;
				m_startingPosition = obj.transform.position;
			}
		}
	}

    private void onShowHUD()
    {
        enableHUD(true);
    }

    private void onHideHUD()
    {
        enableHUD(false);
    }

    private void OnSocialWidget()
    {
        // m_socialNotifs is null until worldLoadComplete has run.
        m_socialNotifs.toggle();
    }

	private void OnMainScreenClosed()
	{       
        enableHUD(true);
        updateStoreNotif();
	}

	private void setupTutorialBattle()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		// Picks the next initial target from the player's list and loads it as the battle.
		// loadIntoMetaMap uses the same lookup to choose between the map and this battle.
		Tutorial.InitialTarget target = Tutorial.getTarget(player.InitialTargets);

		Tutorial.loadTarget(target);
	}

    /// <summary>
    /// Claims the screen for a full-screen UI. It hides the dynamic layer, ends idle, and closes
    /// the inbox, range display and chat. Unless forced, it returns false without doing anything
    /// when a screen is open or the world is being left.
    /// </summary>
    private bool enterScreen(bool force = false)
    {
		if (!force)
		{
			if (m_screenOpen || m_exiting)
			{
				return false;
			}
		}

		m_screenOpen = true;
        NGUIUtils.DynamicLayer.SetActive(false);
        WorldDispatcher.onScreenOpened();
        WorldDispatcher.idleEnded();
        if (WorldDispatcher.instance.OnHideInbox != null)
        {
            WorldDispatcher.instance.OnHideInbox();
        }
        if (WorldDispatcher.instance.OnHideRanges != null)
        {
            WorldDispatcher.instance.OnHideRanges(true);
        }
        
        ChatUIController.Close();

		return true;
    }

    private void exitScreen()
    {
        // Undoes enterScreen, reopens chat when the rank allows, and releases the screen claim. It
        // does not check whether a screen was actually open.
        NGUIUtils.DynamicLayer.SetActive(true);
        Hints.Instance.updateVisibility();
        UIDrawCall.ReleaseInactive();

        showChat();

		m_screenOpen = false;
    }

	private void enableHUD(bool active)
	{
		// Does nothing before Start has found the HUD, or after OnDestroy has cleared it.
		if (m_hud == null) return;

		foreach (GameObject go in m_hudElements)
		{
			go.SetActive(active);
		}

		NGUIUtils.DynamicLayer.SetActive(active);

		// Showing the HUD releases the screen through exitScreen. Hiding it tries to claim the
		// screen, which is silently refused if one is already open.
		if (active)
		{
            exitScreen();
		}
        else
        {
            enterScreen();
        }
	}

    private void showChat()
    {
        Player player = Player.getPlayer(UserSerialization.ELocation.Home);

        // Chat is only created once the command rank reaches the alliance unlock rank from
        // Settings.
        if (player.CommandRank >= Settings.AllianceUnlockCR)
        {
            ChatUIController.Create();
        }
    }

	private void updateMetaNotif()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		if (player.TutorialData.isDone((int)MainTutorialSeq.META_UNLOCKED))
		{
			MetaData data = MetaData.getMetaData(UserSerialization.ELocation.Home);
			// Only a count of exactly 1 shows "!". Any other value clears the badge. Nothing is
			// changed before META_UNLOCKED is done.
			if (data.getNotifs() == 1)
			{
				m_metaNotif.setValue("!");
			}
			else
			{
				m_metaNotif.setValue(0);
			}
		}
	}

	private void updateStoreNotif()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		int newBuildingCount = player.NewsData.getCount(NewsCategory.NewBuilding);
		int moreOfEach = player.NewsData.getCount(NewsCategory.MoreOfABuilding);
		// The badge shows the sum of both news categories. For example, 2 new buildings and 1
		// extra building show 3.
		m_storeNotif.setValue(newBuildingCount + moreOfEach);
	}

	private void updateWallButton()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);

        Transform wall = m_hud.getTransform("1 Chat");
		// The chat button is shown only from command rank 3, and its badge always starts hidden.
		wall.gameObject.SetActive(player.CommandRank >= 3);

        Transform notif = wall.gameObject.getTransform("Badge");
        notif.gameObject.SetActive(false);
	}

	private void updateMetaScripts(float time)
	{
		if (!m_exiting)
		{
			MetaMapScript.Update(time);
		}
	}

	private void updateAttackButton()
	{
		GameObject attack = GameObject.Find("Button Attack");
		Transform icon = attack.getTransform("Sprite Icon");

		UISprite spriteIcon = icon.GetComponent<UISprite>();
		if (loadIntoMetaMap())
		{
			spriteIcon.spriteName = "ic_Map";
			attack.setLabel("Label", Localizer.lookup("ui:world_Map"));
		}
		else
		{
			spriteIcon.spriteName = "ic_Attack";
			attack.setLabel("Label", Localizer.lookup("ui:world_Attack"));

			// Turning the button off and on again re-runs the enable handlers on its components
			// after the icon and label have changed.
			attack.SetActive(false);
			attack.SetActive(true);
		}
    }

	private void updateBuildMenuButton()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);

		// Until the build menu tutorial is done, the shop button and the main menu are hidden.
		if (!player.TutorialData.isDone((int)MainTutorialSeq.BUILD_MENU))
		{
			GameObject shop = GameObject.Find("Button Shop");
			shop.SetActive(false);

			Transform main = NGUIUtils.HUD.getTransform("0 Main");
			main.gameObject.SetActive(false);
		}
	}

	private void updateHangarButton()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);

		if (!player.TutorialData.isDone((int)MainTutorialSeq.HANGAR_UNLOCKED))
		{
			Transform hangar = NGUIUtils.HUD.getTransform("Button Rigs");
			hangar.gameObject.SetActive(false);
		}
	}

	private bool loadIntoMetaMap()
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		Tutorial.InitialTarget target = Tutorial.getTarget(player.InitialTargets);
		// Returns false while an initial tutorial target remains, and true once none is left.
		if (target != null)
		{
			return false;
		}

		return true;
    }

	private void onMenuButton(object data)
	{
		// The menu key opens settings only while the HUD root is active, so it does nothing while
		// another screen hides the HUD.
		if (m_hud != null && m_hudElements != null && m_hudElements[0].activeSelf)
		{
			onSettingsClicked();
		}
	}

	private void onSettingsClicked()
	{
		if (!m_exiting)
		{
			enableHUD(false);
			SettingsController.create(new SettingsController.Callback(onSettingsClosed));
		}
	}

    private void onSettingsClosed()
    {
		// Does nothing if the scene was torn down while settings were open.
		if (m_layerManager != null)
		{
			enableHUD(true);
			setStartingLayer();
		}
    }

    private void onCommandRankClicked()
    {
        if (world.ui.UpgradeRankController.allowPlayerToUpgradeCommandRank())
        {
            onUpgradeRank();
        }
    }

    private void onButtonRigsClicked()
    {
        WorldDispatcher.onScreenOpened();
        units.states.structure.HangarState.openHangar();
    }
    
    private void onAllianceClicked()
    {
        bool valid = PlayerInfoUI.allianceClicked();
        if (valid)
        {
            if (!world.ui.AllianceScreenController.Opened)
            {
                onAlliance(null);
            }
        }
    }

    private void onAlliance(object data)
    {
        // Forced, so the alliance screen opens even when another screen already holds the claim.
        enterScreen(true);
        m_layerManager.removeAll();
        AllianceScreenController.Create(new AllianceScreenController.OnEvent(onAllianceScreenClosed));
    }
    
	private void onLeaderboardsClicked()
	{
		if (enterScreen())
		{
			m_layerManager.removeAll();
			// The leaderboards close through the same handler as the alliance screen, which also
			// refreshes the alliance buttons.
			LeaderboardsController.Create(new LeaderboardsController.OnEvent(onAllianceScreenClosed));
		}
	}

    private void onDisplayPromo(object data)
    {
		if (enterScreen())
		{
			m_layerManager.removeAll();
            // The dispatcher argument is cast to a Promotion with "as", so any other type reaches
            // Create as null.
            world.ui.PromoIntroController.Create(data as Platform.Promotion, new System.Action(onGenericScreenClosed));
		}
    }

    private void onAllianceScreenClosed()
    {
		if (m_layerManager != null)
		{
			exitScreen();
			setStartingLayer();
			PlayerInfoUI.updateAllianceButtons();
		}
    }

	private void onGenericScreenClosed()
	{
		if (m_layerManager != null)
		{
			exitScreen();
            setStartingLayer();
		}
	}
	
	private void showPendingGift()
	{
		enableHUD(false);
		// Whatever closes the gifts screen has to bring the HUD back, because nothing in this
		// class restores it for this path.
		ShowGiftsController.Create();
	}

	private void onLevelupPopupClosed()
	{
		enableHUD(true);
		setStartingLayer();
		updateStoreNotif();
	}

	private void onUpgradeRank()
	{
		if (!m_exiting && enabled)
		{
			enableHUD(false);
			LayerManager.Current.removeAll();
			// onRankUpgraded runs when the upgrade layer ends, with success deciding between the
			// celebration and returning to the HUD.
			LayerManager.Current.addLayer(new UpgradeRankLayer(new UpgradeRankLayer.OnEvent(onRankUpgraded)));
		}
	}

	private void onMechRepaired(object id)
	{
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		if (player.TutorialData.hasPending((int)MainTutorialSeq.REPAIR_FIRST_MECH))
		{
			// While an object info layer is open, the tutorial is deferred. updateTutorial runs
			// setStartingLayer once that layer closes. Otherwise the tutorial starts right away,
			// but only if the HUD is showing.
			if (ObjectTemplateInfoLayer.ACTIVE)
			{
				TutorialManager.WAIT_FOR_SCREEN_CLOSE = true;
			}
			else if (m_hudElements[0].activeSelf)
			{
				setStartingLayer();
			}
		}
	}

    private void onRankUpgraded(bool success)
    {
        if (success)
        {
			int newRank = Player.getPlayer(UserSerialization.ELocation.Home).CommandRank;
			// The rank is read after the upgrade, so the celebration shows the new value. Closing
			// it restores the HUD through onLevelupPopupClosed.
			world.ui.CommandRankCelebrationController.Create(newRank, new System.Action(onLevelupPopupClosed));
		}
		else
		{
			enableHUD(true);
			setStartingLayer();
		}
    }

	private void onInvalidLocation()
	{
		setObjectInvalidLocation(true);
	}

	private void onValidLocation()
	{
		setObjectInvalidLocation(false);
	}

	private void setObjectInvalidLocation(bool invalid)
	{
		if (NGUIUtils.HUD != null)
		{
			// Each name is looked up under the HUD first and then under the windows root. Names
			// found in neither place are skipped.
			String[] objects = { "Button Shop", "Button Attack", "0 Main", "CommandRank Button", "Button Leaderboards","Button Alliance", "Button Rigs" };

			foreach (String objname in objects)
			{
				Transform t = NGUIUtils.HUD.getTransform(objname);
				if (t == null)
				{
					t = NGUIUtils.Windows.getTransform(objname);
				}

				if (t != null)
				{
					UIButton button = t.GetComponent<UIButton>();
					button.isEnabled = !invalid;
				}
			}

			// When the location becomes invalid and the popup list is open with its main toggle
			// on, the toggle is switched off and the button clicked, so the menu does not stay
			// open over a disabled HUD.
			if (invalid)
			{
				Transform poplist = NGUIUtils.HUD.getTransform("Popup List");
				Transform grid = poplist.gameObject.getTransform("Grid");
				if (grid.gameObject.activeSelf)
				{
					Transform t = poplist.gameObject.getTransform("0 Main");
					if (t != null)
					{
						UIToggle toggle = t.gameObject.GetComponent<UIToggle>();
						if (toggle != null && toggle.value)
						{
							toggle.value = !toggle.value;
							poplist.gameObject.clickButton("0 Main");
						}
					}
				}
			}
		}
	}

    private void addDefenseRewards()
    {
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		player.Rewards.createUI();
    }

	private void updateTutorial()
	{
		// Checked every frame from Update. The flag is cleared before setStartingLayer runs, so
		// the deferred start happens only once.
		if (TutorialManager.WAIT_FOR_SCREEN_CLOSE
			&& !ObjectTemplateInfoLayer.ACTIVE)
		{
			TutorialManager.WAIT_FOR_SCREEN_CLOSE = false;
			setStartingLayer();
		}
	}

    private void onAllianceChanged()
    {
        // The handler removes itself only once the alliance data is present. Earlier notifications
        // leave it attached.
        if (Alliance.PlayerAlliance != null)
        {
            Alliance.onAllianceChanged -= new Alliance.OnAllianceChanged(onAllianceChanged);
            PlayerInfoUI.updateAllianceButtons();
        }
    }
}
