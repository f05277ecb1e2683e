using Engine;
using UnityEngine;
using world;

/// <summary>
/// Root behaviour of the combat scene; the current phase is updated with it.
/// </summary>
public class CombatInstance : MonoBehaviour
{
	private static CombatInstance s_instance;
	private static combat.EventQueue s_eventQueue = new combat.EventQueue();
	private static AIProcess s_aiProcess;
	private static Engine.LayerManager s_layerManager;
	private combat.phase.Phase m_phase;
	private combat.MechSelection m_mechSelection;
	// The HUD's reserve rigs, support powers and target panel.
	private combat.ReinforcementUI m_reinforcementUI;
	private combat.SupportPowersUI m_supportPowersUI;
	private combat.TargetPlayerPanel m_targetPanel;
	private Tip m_tip;
	private bool m_fighting;
	// Whether each rig launched had no charged power cell of its own, so that one of the player's
	// was spent on it.
	private System.Collections.Generic.Dictionary<string, bool> m_cellFromInventory = new System.Collections.Generic.Dictionary<string, bool>();
	// The rigs dropped whose power cell the fight has still to report, one a frame (LiveBattle, DeployedId).
	private System.Collections.Generic.Queue<string> m_deployed = new System.Collections.Generic.Queue<string>();

	/// <summary>
	/// Whether a combat scene is running.
	/// </summary>
	public static bool Active()
	{
		return s_instance != null;
	}

	/// <summary>
	/// The combat events (damage, effects, sounds, objects made and removed) that the units'
	/// states and weapons give on the AI thread; they run on the main thread each frame.
	/// </summary>
	public static combat.EventQueue EventQueue
	{
		get { return s_eventQueue; }
	}

	/// <summary>
	/// The thread that runs the units' state machines and the delayed shots.
	/// </summary>
	public static AIProcess AIProcess
	{
		get { return s_aiProcess; }
	}

	/// <summary>
	/// The input layers of the fight (deploy, selection, abilities, powers).
	/// </summary>
	public static Engine.LayerManager LayerManager
	{
		get { return s_layerManager; }
	}

	/// <summary>
	/// Disposes the phase that runs and starts the given one; each frame updates it from then on.
	/// </summary>
	public void setPhase(combat.phase.Phase phase)
	{
		if (m_phase != null)
		{
			m_phase.dispose();
		}
		m_phase = phase;
		m_phase.init();
	}

	/// <summary>
	/// A frame of the fight while both sides stand: the replay's clock, the input layers and the
	/// camera.
	/// </summary>
	public void updateBattle(float time)
	{
		if (combat.CombatState.Replay != null)
		{
			combat.CombatState.Replay.updateTime(time);
		}
		s_layerManager.update(time);
		WorldCamera.instance.update(time);
	}

	/// <summary>
	/// A side has fallen (win: the enemy's): the fight ends as OnEnd tells, and Complete follows.
	/// </summary>
	public void battleComplete(bool win)
	{
		if (combat.CombatDispatcher.instance.OnEnd != null)
		{
			combat.CombatDispatcher.instance.OnEnd(false, false);
		}
		complete(win);
	}

	/// <summary>
	/// The back key in the fight: the player quits, which ends it as a loss.
	/// </summary>
	public void OnBackButton(object data)
	{
		combat.CombatDispatcher.instance.OnEnd(true, false);
	}

	/// <summary>
	/// The pause button shows where the player may leave the fight.
	/// </summary>
	public void updatePauseButton()
	{
		Transform pause = utils.UnityUtils.getTransform(CombatUI.Instance.HUD, "Button Pause");
		pause.gameObject.SetActive(world.tutorial.TutorialManager.allowCombatExit());
	}

	// A fight the player quits, or whose time runs out before either side has fallen, is lost.
	private void onEnd(bool playerQuit, bool timerExpired)
	{
		if ((playerQuit || timerExpired) && !(m_phase is combat.phase.Complete))
		{
			complete(false);
		}
	}

	// A live fight that ends is a battle whose outcome Complete shows and stores; a test of defences
	// stores none, and the home base keeps what its player spent on it (the attack's price).
	private void complete(bool win)
	{
		combat.CombatState.PhaseState = combat.CombatState.EPhaseState.NotActive;
		if (combat.CombatDispatcher.instance.OnCombatComplete != null)
		{
			combat.CombatDispatcher.instance.OnCombatComplete();
		}
		if (combat.CombatState.Mode == combat.CombatState.EMode.Live)
		{
			combat.CombatState.Mode = combat.CombatState.EMode.Battle;
			if (combat.CombatState.shouldStoreState())
			{
				combat.CombatResult.complete(win);
			}
			else
			{
				Player.getPlayer(UserSerialization.ELocation.Home).combatEnded();
			}
		}
		setPhase(new combat.phase.Complete(win, win));
	}

	/// <summary>
	/// Tries the defences of a member of the player's alliance: the member's base is scouted, then
	/// fought as a test that changes neither side.
	/// </summary>
	public static void AttackAllianceMember(int location, int memberId)
	{
		combat.CombatState.Location = location;
		combat.CombatState.TargetUserId = memberId;
		combat.CombatState.Type = combat.CombatState.EType.TestDefences;
		LoadSceneInstance.LoadScene(LoadSceneInstance.ESceneType.Scout);
	}

	protected virtual void Awake()
	{
		utils.NGUIUtils.Awake();
		s_instance = this;
		s_eventQueue = new combat.EventQueue();
		s_aiProcess = new AIProcess();
		s_aiProcess.init();
		s_layerManager = new Engine.LayerManager();
		combat.CombatDispatcher.instance.OnEnd += onEnd;
		combat.CombatDispatcher.instance.OnStart += onStart;
		combat.CombatDispatcher.instance.OnCombatStart += onCombatStart;
		combat.CombatDispatcher.instance.OnCombatComplete += onCombatComplete;
	}

	// The line-up is launched: the reserve rigs and the support powers take their places on the HUD
	// before the rigs are made.
	private void onStart()
	{
		m_reinforcementUI = new combat.ReinforcementUI(utils.UnityUtils.getTransform(CombatUI.Instance.HUD, "Reinforcements"));
		m_reinforcementUI.init();
		m_supportPowersUI = new combat.SupportPowersUI(utils.UnityUtils.getTransform(CombatUI.Instance.HUD, "Powers").gameObject, combat.CombatState.Mode != combat.CombatState.EMode.Replay);
		units.states.StateDispatcher.instance.OnMechKilled += onMechKilled;
		units.states.StateDispatcher.instance.OnReinforce += onReinforce;
		foreach (Mech mech in combat.CombatState.Mechs)
		{
			m_cellFromInventory[mech.Id] = Player.getPlayer(UserSerialization.ELocation.Home).MechData.numActivePowerCells(mech.Id, true) == 0;
		}
	}

	// A reserve rig dropped in: the fight reports the power cell it used (LiveBattle, DeployedId).
	private void onReinforce(int id, object data)
	{
		PlayerAI ai = ObjectManager.instance.getEntry(id).unitAi as PlayerAI;
		m_deployed.Enqueue(ai.Mech.Id);
	}

	// A rig of the player's that falls makes way for the first reserve not yet called: the reserve
	// may be dropped, and takes the fallen rig's place on the HUD (ReinforcementMapping).
	private void onMechKilled(int id, ref object data)
	{
		foreach (GameObject mech in ObjectManager.instance.PlayerUnits)
		{
			PlayerAI ai = mech.GetComponent<PlayerAI>();
			if (ai != null && ai.Reinforcement && !combat.CombatState.instance.ReinforcementMapping.ContainsKey(mech.GetInstanceID()))
			{
				combat.CombatState.instance.ReinforcementMapping[mech.GetInstanceID()] = id;
				return;
			}
		}
	}

	private void onCombatStart()
	{
		m_fighting = true;
		// The first drop lands the whole battle group at once: each rig the player holds reports its cell.
		foreach (GameObject mech in ObjectManager.instance.PlayerMechs)
		{
			string id = mech.GetComponent<PlayerAI>().Mech.Id;
			if (combat.CombatState.shouldUsePowerCells() && Player.getPlayer(UserSerialization.ELocation.Home).MechData.getMech(id) != null)
			{
				m_deployed.Enqueue(id);
			}
		}
		m_mechSelection.active(true);
	}

	private void onCombatComplete()
	{
		m_fighting = false;
		m_mechSelection.active(false);
		if (m_reinforcementUI != null)
		{
			m_reinforcementUI.active(false);
		}
	}

	/// <summary>
	/// The scene's managers, as WorldInstance sets up the home base's, and the fight's record;
	/// then the target's base: the replay's own in a replay, else the target user's as the server
	/// keeps it. The phases start from Init once that base is built and the scene has loaded.
	/// </summary>
	protected virtual void Start()
	{
		GPUSkinManager.Initialize();

		WorldDispatcher.Init();
		WorldGrid.Init();
		WorldInput.Init();
		WallManager.Init(UserSerialization.ELocation.Away);
		rendering.TerrainGridTexture.Init();
		BeamManager.Init();
		pathing.PathManager.Init();

		utils.NGUIUtils.SceneInit();
		utils.UnityUtils.SceneInit();
		utils.TimeUtils.Reset();
		// The HUD's slot of each of the player's mechs, as the mechs join the fight, and its tips line.
		m_mechSelection = new combat.MechSelection();
		m_tip = new Tip(utils.UnityUtils.getTransform(CombatUI.Instance.HUD, "Label Tips").gameObject);

		combat.CombatState.create();
		combat.CombatResult.begin();
		ObjectManager.instance.combatInit();
		settings.Tutorial.combatInit();

		if (combat.CombatState.Mode == combat.CombatState.EMode.Replay)
		{
			UserSerialization.setUser(combat.CombatState.Replay.Blob, UserSerialization.ELocation.Away);
			// The home player kept in its blob for the way back (as the world left it), then the attacker
			// as the record kept it, whose rigs the replay makes, and the target's name and rank.
			UserSerialization.savePlayerForCache();
			Player.load(combat.CombatState.Replay.PlayerBlob, UserSerialization.ELocation.Home);
			combat.CombatState.TargetUserName = settings.SettingsReader.getPossibleString(combat.CombatState.Replay.Stats, "targetName");
			combat.CombatState.TargetCommandRank = settings.SettingsReader.getPossibleInt(combat.CombatState.Replay.Stats, "targetRank");
			// A record is of a player's base (the server keeps none of a bot's), whatever fight came before.
			combat.CombatState.Bot = false;
			createTargetWorld();
		}
		else
		{
			net.ResponsePromise promise = rpc.User.read(combat.CombatState.TargetUserId);
			promise.onSuccess = (object data) =>
			{
				combat.CombatState.TargetUserName = settings.SettingsReader.getPossibleString((System.Collections.Generic.Dictionary<string, object>)data, "name");
				UserSerialization.load(data, UserSerialization.ELocation.Away);
				createTargetWorld();
			};
		}
	}

	private void createTargetWorld()
	{
		UserSerialization.ELocation location = UserSerialization.ELocation.Away;
		metaMap.MetaData.load(UserSerialization.GetMetaBlob(location), location);
		Player.load(UserSerialization.GetPlayerBlob(location), location);
		Player target = Player.getPlayer(location);
		combat.CombatState.TargetRating = target.Rating;

		Creator.create(combat.CombatState.TargetUserId, location, new Creator.OnEvent(onTargetWorldCreated), UserSerialization.GetWorldBlob(location), this);
	}

	private void onTargetWorldCreated(object worldBlob)
	{
		WorldSerializer.load(worldBlob, UserSerialization.ELocation.Away, false);
		// A replay's target is the record's, as the fight started: the same loot available.
		combat.CombatResult.targetLoaded();
		WorldCamera.Init();

		loading.AsyncSceneLoader.OnLoadComplete += onLoadComplete;
		loading.AsyncSceneLoader.OnSceneCreated.Invoke();
	}

	private void onLoadComplete()
	{
		loading.AsyncSceneLoader.OnLoadComplete -= onLoadComplete;
		loading.AsyncSceneLoader.loadComplete(net.CYTATEC.instance.getUserId());
		m_targetPanel = new combat.TargetPlayerPanel();
		m_targetPanel.init();
		m_targetPanel.initForCombat();

		setPhase(new combat.phase.Init());
	}

	protected virtual void Update()
	{
		if (m_phase == null)
		{
			return;
		}
		// The units' places as the AI thread reads them this frame.
		ObjectManager.instance.store();
		// A replayed battle's events that are due reach the units before their pass, as the live
		// fight's crits did; its orders wait for the phase's update (ReplayBattle), where the live input gave them.
		if (combat.CombatState.Mode == combat.CombatState.EMode.Replay && combat.CombatState.PhaseState == combat.CombatState.EPhaseState.Active)
		{
			combat.CombatState.Replay.execute(false);
		}
		s_aiProcess.update(Time.deltaTime);
		// The AI thread's pass of this frame is done before its events run.
		Platform.ThreadManager.WaitForIdle();
		s_eventQueue.execute();
		m_phase.update(Time.deltaTime, this);
		if (m_deployed.Count > 0 && combat.CombatState.instance.DeployedId == null)
		{
			bool inventory;
			combat.CombatState.instance.DeployedId = m_deployed.Dequeue();
			combat.CombatState.instance.DeployedVal = m_cellFromInventory.TryGetValue(combat.CombatState.instance.DeployedId, out inventory) && inventory;
		}
		if (m_supportPowersUI != null)
		{
			m_supportPowersUI.update(Time.deltaTime);
		}
		for (int i = 0; m_fighting && i < 3; i++)
		{
			m_targetPanel.setResources(i);
		}
	}

	protected virtual void OnDestroy()
	{
		combat.CombatDispatcher.instance.OnEnd -= onEnd;
		combat.CombatDispatcher.instance.OnStart -= onStart;
		combat.CombatDispatcher.instance.OnCombatStart -= onCombatStart;
		combat.CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
		if (m_reinforcementUI != null)
		{
			units.states.StateDispatcher.instance.OnMechKilled -= onMechKilled;
			units.states.StateDispatcher.instance.OnReinforce -= onReinforce;
			m_reinforcementUI.dispose();
			m_supportPowersUI.dispose();
		}
		if (m_targetPanel != null)
		{
			m_targetPanel.dispose();
		}
		// The fight's mode ends with it: the home base that follows loads a HomePlayer, not a ReplayPlayer.
		combat.CombatState.Mode = combat.CombatState.EMode.Live;
		if (m_tip != null)
		{
			m_tip.dispose();
			m_tip = null;
		}
		if (m_phase != null)
		{
			m_phase.dispose();
			m_phase = null;
		}
		if (m_mechSelection != null)
		{
			m_mechSelection.dispose();
			m_mechSelection = null;
		}
		// The fight's units go before the thread that runs their states.
		ObjectManager.instance.deinit();
		s_layerManager.dispose();
		if (s_aiProcess != null)
		{
			s_aiProcess.deinit();
			s_aiProcess = null;
		}
		// Events left over from this fight are not run in the next.
		s_eventQueue = new combat.EventQueue();

		utils.NGUIUtils.Dispose();
		utils.UnityUtils.SceneDispose();
		WallManager.Dispose();
		WorldInput.Dispose();
		if (WorldCamera.instance != null)
		{
			WorldCamera.Dispose();
		}
		pathing.PathManager.Dispose();
		WorldGrid.Dispose();
		BeamManager.Dispose();
		WorldDispatcher.Dispose();
		rendering.TerrainGridTexture.Dispose();
		combat.CombatState.destroy();
		if (s_instance == this)
		{
			s_instance = null;
		}
	}
}
