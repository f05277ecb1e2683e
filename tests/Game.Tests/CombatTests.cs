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
		// The templates and strings as the boot batch reads them from the server stand-in.
		void InitTemplatesFromTheServer()
		{
			using (GameServer.Server server = GameServer.Server.Start(UnityEngine.Resources.Folder, Path.Combine(m_dataDir, "players"), 0))
			{
				Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(server.Url));
				bool done = false;
				Batch batch = new Batch("init");
				batch.onComplete = ms => done = true;
				batch.AddJob(new InitTemplates());
				batch.AddJob(new InitConfig());
				batch.AddJob(new InitLocalizer());
				batch.AddJob(new InitManifest());
				batch.AddJob(new InitEnvironments());
				batch.AddJob(new InitProcessManager());
				batch.AddJob(new InitVerifyNetworkReachability());
				batch.Start();
				Assert.True(RunUntil(() => done, 400));
			}
		}

		// A unit of a side, standing in the object manager as the units' own start puts it.
		static GameObject Unit(string name, bool player)
		{
			GameObject obj = new GameObject(name);
			obj.AddComponent<UnitAI>();
			ObjectManager.instance.register(obj.GetInstanceID(), obj);
			if (player)
			{
				ObjectManager.instance.registerPlayerUnit(obj);
				ObjectManager.instance.PlayerMechs.Add(obj);
			}
			else
			{
				ObjectManager.instance.registerEnemyUnit(obj);
			}
			return obj;
		}

		[Fact]
		public void AReplayRunsFromInitThroughItsDeployAndBattleToCompleteAndPlaysItsEventsAtTheirTimes()
		{
			CaptureOutput(InitTemplatesFromTheServer);
			Player.load(null, UserSerialization.ELocation.Home);
			Player.load(null, UserSerialization.ELocation.Away);
			CoreRulesScene.BuildUi();
			NGUIUtils.Awake();
			NGUIUtils.SceneInit();
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			WorldInput.Init();
			Engine.audio.AudioManager.Init();
			WorldGrid.Init();
			pathing.PathManager.Init();
			WorldCamera.Init();
			CombatState.create();
			CombatState.Mode = CombatState.EMode.Replay;

			// The drop pods' bundle, downloaded before the fight as the game has it by then.
			if (!assets.AssetBundles.Instance.isBundleLoaded("structures"))
			{
				assets.AssetBundles.Instance.addBundle("structures", new AssetBundle());
			}

			// The record: the mech deployed at once, two camera moves a second apart, the player quitting
			// two seconds later.
			Replay replay = new Replay(0);
			replay.addEvent(new combat.replay.Start(new Vector3(10f, 0f, 10f)));
			replay.updateTime(1f);
			replay.addEvent(new CameraMove(new Vector3(20f, 0f, 20f)));
			replay.updateTime(1f);
			replay.addEvent(new CameraMove(new Vector3(30f, 0f, 30f)));
			replay.updateTime(2f);
			replay.addEvent(new Quit());
			replay.Time = 0f;
			CombatState.Replay = replay;

			GameObject mech = Unit("mech", true);
			GameObject guard = Unit("guard", false);

			// What happens, with the replay's clock and the phase's input state at that moment.
			List<string> seen = new List<string>();
			List<float> times = new List<float>();
			Action<string> note = what => { seen.Add(what + " " + CombatState.PhaseState); times.Add(CombatState.Replay.Time); };
			CombatDispatcher.onDataEvent deployed = pos => note("deploy " + pos);
			CombatDispatcher.onEvent started = () => note("battle selected=" + GroupControl.instance.isSelected(mech.GetInstanceID()));
			CombatDispatcher.onDataEvent moved = pos => note("camera " + pos);
			CombatDispatcher.onEndEvent ended = (quit, timer) => note("end quit=" + quit);
			CombatDispatcher.onEvent completed = () => note("complete");
			CombatDispatcher.instance.OnPlayerStart += deployed;
			CombatDispatcher.instance.OnStart += started;
			CombatDispatcher.instance.OnCameraMoved += moved;
			CombatDispatcher.instance.OnEnd += ended;
			CombatDispatcher.instance.OnCombatComplete += completed;
			try
			{
				new GameObject("Instance").AddComponent<CombatInstance>();
				string log = CaptureOutput(() => EngineHost.RunFrames(100));

				Assert.Equal(new[] {
					"deploy (10.0, 0.0, 10.0) Deploy", "battle selected=True Active",
					"camera (20.0, 0.0, 20.0) Active", "camera (30.0, 0.0, 30.0) Active",
					"end quit=True Active", "complete NotActive" }, seen);
				// Each event plays on the first frame whose clock has reached the time it was recorded at.
				float[] recorded = { 0f, 0f, 1f, 2f, 4f, 4f };
				for (int i = 0; i < recorded.Length; i++)
				{
					Assert.InRange(times[i], recorded[i], recorded[i] + EngineHost.FrameStep + 0.001f);
				}
				// A replay that is over goes back to the base.
				Assert.Contains("'" + LoadSceneInstance.WORLD_SCENE + "'", log);
			}
			finally
			{
				CombatDispatcher.instance.OnPlayerStart -= deployed;
				CombatDispatcher.instance.OnStart -= started;
				CombatDispatcher.instance.OnCameraMoved -= moved;
				CombatDispatcher.instance.OnEnd -= ended;
				CombatDispatcher.instance.OnCombatComplete -= completed;
				ObjectManager.instance.unregisterPlayerUnit(mech);
				ObjectManager.instance.unregisterEnemyUnit(guard);
				ObjectManager.instance.deinit();
				GroupControl.instance.hide();
				CombatState.destroy();
				CombatState.Replay = null;
				CombatState.Mode = CombatState.EMode.Live;
			}
		}
	}
}
