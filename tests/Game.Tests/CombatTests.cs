using System;
using System.Collections.Generic;
using System.IO;
using combat;
using combat.replay;
using Engine;
using UnityEngine;
using utils;
using world;
using Xunit;

namespace Game.Tests
{
	// The combat scene's phases as CombatInstance runs them on the stand-in loop, in replay mode: the
	// recorded deploy, the battle, and the events of the record played back on the replay's clock.
	public class CombatTests : ConfigTest
	{
		GameObject m_mech;
		GameObject m_guard;
		readonly List<string> m_seen = new List<string>();
		readonly List<float> m_times = new List<float>();

		// What happens in the fight, with the replay's clock and the phase's input state at that moment.
		void Note(string what)
		{
			m_seen.Add(what + " " + CombatState.PhaseState);
			m_times.Add(CombatState.Replay.Time);
		}

		void OnDeployed(object pos) { Note("deploy " + pos); }
		void OnBattle() { Note("battle selected=" + GroupControl.instance.isSelected(m_mech.GetInstanceID())); }
		void OnCamera(object pos) { Note("camera"); }
		void OnMoved(int id, Vector3 pos) { Note("move " + (id == m_mech.GetInstanceID()) + " " + pos); }
		void OnEnded(bool quit, bool timer) { Note("end quit=" + quit); }
		void OnCompleted() { Note("complete"); }

		// A unit of a side, standing in the object manager as the units' own start puts it; the player's
		// also carries the mech it is for the HUD (a PlayerAI that does not run).
		static GameObject Unit(string name, bool player)
		{
			GameObject obj = new GameObject(name);
			obj.AddComponent<UnitAI>();
			if (player)
			{
				PlayerAI ai = obj.AddComponent<PlayerAI>();
				ai.enabled = false;
				ai.Mech = new Mech { Id = "1", Template = settings.MechTemplate.getTemplate("mech01_01") };
			}
			ObjectManager.instance.register(obj.GetInstanceID(), obj);
			if (player)
			{
				ObjectManager.instance.registerPlayerUnit(obj);
				ObjectManager.instance.PlayerMechs.Add(obj);
				// the first of the line-up, as the units' factory maps it
				ObjectManager.instance.updateMechMapping(obj.GetInstanceID(), 0);
			}
			else
			{
				ObjectManager.instance.registerEnemyUnit(obj);
			}
			return obj;
		}

		// The player, a mech of the player's and a guard of the defender's as the game has set them up
		// when the phases begin; then the scene's Instance, which sets up the scene and the target's base,
		// and starts the phases with Init once they stand.
		void StartCombat(CombatState.EMode mode)
		{
			// The player at home, with its map and the blob the start keeps them in, as every fight has them.
			UserSerialization.setUser(new Dictionary<string, object>(), UserSerialization.ELocation.Home);
			metaMap.MetaData.load(null, UserSerialization.ELocation.Home);
			Player.load(null, UserSerialization.ELocation.Home).TutorialData.complete(1, false);
			CombatState.Mode = mode;
			// The mech stands in the fight already, so none is left for the phases to make.
			CombatState.Mechs = new List<Mech>();
			CombatState.ReinforcementState = new List<bool>();
			m_mech = Unit("mech", true);
			m_guard = Unit("guard", false);
			new GameObject("Instance").AddComponent<CombatInstance>();
			// The mech joins the fight once the scene has started, as its start tells the HUD.
			EngineHost.RunFrames(1);
			CombatDispatcher.instance.OnCharacterAdded(m_mech);
		}

		// The combat scene as its files hold it: the UI with the HUD's slot of a mech, and the camera.
		static void CombatScene()
		{
			GameObject ui = CoreRulesScene.BuildUi();
			GameObject mechs = new GameObject("Mechs");
			mechs.transform.parent = ui.transform.Find("HUD");
			GameObject table = new GameObject("UI Table");
			table.transform.parent = mechs.transform;
			table.AddComponent<UITable>();
			GameObject slot = new GameObject("Mech");
			slot.transform.parent = table.transform;
			slot.AddComponent<UIButton>();
			foreach (string part in new[] { "Sprite Mech", "Sprite Checked", "Label Level", "FX_Disabled" })
			{
				GameObject child = new GameObject(part);
				child.transform.parent = slot.transform;
			}
			slot.transform.Find("Sprite Mech").gameObject.AddComponent<UITexture>();
			slot.transform.Find("Label Level").gameObject.AddComponent<UILabel>();
			// The HUD's timer, reserve rigs, support powers, target panel and tips line, which CombatInstance fills.
			foreach (string path in new[] { "Timer", "Label Tips", "Reinforcements/Unit 30", "Reinforcements/Unit 20", "Reinforcements/Unit 10", "Powers/Grid",
				"Panel/View Alliance", "Panel/Sprite Command Rank/Label Name", "Panel/Sprite Command Rank/Label NameExpand",
				"Panel/Sprite Command Rank/Label Rank", "Panel/Sprite Command Rank/Label Level", "Panel/Label Available", "Panel/Label Damage",
				"Panel/Resource/Bar", "Panel/Credits/Bar", "Panel/AvailableLoot/Label_Resource", "Panel/AvailableLoot/Label_Credits" })
			{
				Transform parent = ui.transform.Find("HUD");
				foreach (string name in path.Split('/'))
				{
					Transform child = parent.Find(name) ?? new GameObject(name).transform;
					child.parent = parent;
					parent = child;
				}
				if (parent.name.StartsWith("Label"))
				{
					parent.gameObject.AddComponent<UILabel>();
				}
				else if (parent.name == "Bar")
				{
					parent.gameObject.AddComponent<UIProgressBar>();
				}
			}
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			// The scene's camera looks down on the ground at an angle.
			camera.transform.rotation = Quaternion.Euler(60f, 45f, 0f);
			Engine.audio.AudioManager.Init();
			// The drop pods' bundle, downloaded before the fight as the game has it by then.
			if (!assets.AssetBundles.Instance.isBundleLoaded("structures"))
			{
				assets.AssetBundles.Instance.addBundle("structures", new AssetBundle());
			}
		}

		// The scene goes, and the fight's units and record with it.
		void EndCombat()
		{
			ObjectManager.instance.unregisterPlayerUnit(m_mech);
			ObjectManager.instance.unregisterEnemyUnit(m_guard);
			GameObject instance = GameObject.Find("Instance");
			if (instance != null)
			{
				UnityEngine.Object.DestroyImmediate(instance);
			}
			GroupControl.instance.hide();
			// The next scene's HUD shows the mechs' table again, as its file holds it.
			Transform mechs = GameObject.Find("HUD").transform.Find("Mechs");
			mechs.gameObject.SetActive(true);
			mechs.Find("UI Table").gameObject.SetActive(true);
		}

		void Watch(bool on)
		{
			CombatDispatcher d = CombatDispatcher.instance;
			if (on)
			{
				d.OnPlayerStart += OnDeployed; d.OnStart += OnBattle; d.OnCameraMoved += OnCamera; d.OnMove += OnMoved; d.OnEnd += OnEnded; d.OnCombatComplete += OnCompleted;
			}
			else
			{
				d.OnPlayerStart -= OnDeployed; d.OnStart -= OnBattle; d.OnCameraMoved -= OnCamera; d.OnMove -= OnMoved; d.OnEnd -= OnEnded; d.OnCombatComplete -= OnCompleted;
			}
		}

		[Fact]
		public void AReplayRunsFromInitThroughItsDeployAndBattleToCompleteAndPlaysItsEventsAtTheirTimes()
		{
			CaptureOutput(InitTemplatesFromTheServer);
			// The record: the mech deployed at once, two camera moves a second apart, the player quitting
			// two seconds later.
			Replay replay = new Replay(0);
			// The target's blob, which every record keeps and the replay's loot is read from.
			replay.Blob = new Dictionary<string, object> { { UserSerialization.PLAYER, new Dictionary<string, object>() } };
			replay.addEvent(new combat.replay.Start(new Vector3(10f, 0f, 10f)));
			replay.updateTime(1f);
			replay.addEvent(new CameraMove(new Vector3(20f, 0f, 20f)));
			replay.updateTime(1f);
			replay.addEvent(new CameraMove(new Vector3(30f, 0f, 30f)));
			replay.updateTime(2f);
			replay.addEvent(new Quit());
			replay.Time = 0f;
			CombatState.Replay = replay;
			CombatScene();
			Watch(true);
			try
			{
				StartCombat(CombatState.EMode.Replay);
				string log = CaptureOutput(() => EngineHost.RunFrames(100));

				Assert.Equal(new[] {
					"deploy (10.0, 0.0, 10.0) Deploy", "battle selected=True Active", "camera Active", "camera Active",
					"end quit=True Active", "complete NotActive" }, m_seen);
				// Each event plays on the first frame whose clock has reached the time it was recorded at.
				float[] recorded = { 0f, 0f, 1f, 2f, 4f, 4f };
				for (int i = 0; i < recorded.Length; i++)
				{
					Assert.True(m_times[i] >= recorded[i] && m_times[i] <= recorded[i] + EngineHost.FrameStep + 0.001f, i + ": " + string.Join(",", m_times));
				}
				// A replay that is over goes back to the base.
				Assert.Contains("'" + LoadSceneInstance.WORLD_SCENE + "'", log);
			}
			finally
			{
				Watch(false);
				EndCombat();
				CombatState.Replay = null;
				CombatState.Mode = CombatState.EMode.Live;
			}
		}

		[Fact]
		public void ALiveBattleRecordsItsDeployCameraMoveOrderAndQuitAndItsReplayPlaysThemBackAtTheSameTimes()
		{
			CaptureOutput(InitTemplatesFromTheServer);
			// A fight that skips the flyby, as the tutorial's first fights do, against the base of a player
			// that the server stand-in keeps.
			CombatState.TutorialTarget = new settings.Tutorial.InitialTarget { DisableFlyby = true };
			GameServer.Server server = GameServer.Server.Start(UnityEngine.Resources.Folder, Path.Combine(m_dataDir, "players"), 0);
			Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(server.Url));
			bool signedIn = false;
			net.CYTATEC.reset();
			net.CYTATEC.instance.OnInitSuccess = data => signedIn = true;
			net.CYTATEC.instance.init();
			Assert.True(RunUntil(() => signedIn, 400));
			CombatState.TargetUserId = net.CYTATEC.instance.getUserId();
			CombatScene();
			Watch(true);
			try
			{
				StartCombat(CombatState.EMode.Live);
				Assert.True(RunUntil(() => CombatState.PhaseState == CombatState.EPhaseState.Deploy, 400));
				// The player taps the deploy zone where it shows on the screen, fights for three seconds
				// and quits.
				Rect zone = settings.TerrainTileTemplate.GetMechDeployRects(Player.getPlayer(UserSerialization.ELocation.Away).MapIndex)[0];
				Vector3 tap = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
				Vector3 ground = GroundUtils.getGroundPosition(tap);
				while (tap.y > 0f && !zone.Contains(new Vector2(ground.x, ground.z)))
				{
					tap.y -= 1f;
					ground = GroundUtils.getGroundPosition(tap);
				}
				WorldInput.instance.OnStart(tap);
				WorldInput.instance.OnEnd(tap);
				EngineHost.RunFrames(60);
				Assert.Equal(CombatState.EPhaseState.Active, CombatState.PhaseState);
				// A tap on the ground away from the selected mech sends it there.
				Vector3 order = new Vector3(Screen.width / 2f, Screen.height / 2f + 40f, 0f);
				string moved = "move True " + GroundUtils.getGroundPosition(order) + " Active";
				WorldInput.instance.OnStart(order);
				WorldInput.instance.OnEnd(order);
				EngineHost.RunFrames(30);
				UnityEngine.Object.FindObjectOfType<CombatInstance>().OnBackButton(null);
				EngineHost.RunFrames(2);
				Assert.Equal(new[] { "deploy " + tap + " Deploy", moved, "end quit=True Active", "complete NotActive" }, m_seen);
				Vector3 deployed = m_mech.transform.position;
				float move = m_times[1], quit = m_times[2];

				// The record, saved as the server keeps it and loaded back, played from its start in a new
				// combat scene.
				object saved = MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(CombatState.Replay.save()));
				EndCombat();
				m_seen.Clear();
				m_times.Clear();
				CombatState.Replay = Replay.load((Dictionary<string, object>)saved);
				StartCombat(CombatState.EMode.Replay);
				CaptureOutput(() => EngineHost.RunFrames(200));
				// The deploy at the start, the camera's moves and the order in the battle, the quit at its end.
				Assert.Equal(new[] {
					"deploy " + deployed + " Deploy", "battle selected=True Active", moved,
					"end quit=True Active", "complete NotActive" }, m_seen.FindAll(e => e != "camera Active"));
				int end = m_seen.IndexOf("end quit=True Active");
				Assert.True(end > 2);
				Assert.All(m_seen.GetRange(2, end - 2), e => Assert.True(e == "camera Active" || e == moved));
				// The deploy plays where the mech landed, the order to the mech of the line-up's first place
				// (the replay's own mech) at the time it was given, the quit at the time the player quit.
				Assert.Equal(deployed, m_mech.transform.position);
				Assert.InRange(m_times[m_seen.IndexOf(moved)], move, move + EngineHost.FrameStep + 0.001f);
				Assert.InRange(m_times[end], quit, quit + EngineHost.FrameStep + 0.001f);
			}
			finally
			{
				Watch(false);
				EndCombat();
				server.Dispose();
				net.CYTATEC.reset();
				CombatState.TutorialTarget = null;
				CombatState.Replay = null;
				CombatState.Mode = CombatState.EMode.Live;
			}
		}
	}
}
