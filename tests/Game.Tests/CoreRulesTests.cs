using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Engine;
using metaMap;
using settings;
using utils;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// What a scene file holds for the UI: the UI root with its camera, the HUD and the windows' parent.
	static class CoreRulesScene
	{
		public static GameObject BuildUi()
		{
			GameObject root = new GameObject("UI Root");
			root.AddComponent<UIRoot>();
			GameObject camera = new GameObject("UICamera");
			camera.transform.parent = root.transform;
			camera.AddComponent<Camera>();
			camera.AddComponent<UICamera>();
			new GameObject("HUD").transform.parent = root.transform;
			new GameObject("Windows").transform.parent = root.transform;
			return root;
		}
	}

	// The sectors' state machines on the meta map, and the mechs' repairs, with the templates read from
	// config.json; the server stand-in answers the config and takes the calls to the game's server.
	public class CoreRulesTests : ConfigTest, IDisposable
	{
		const int ARENA_SECTOR = 65542;
		const int OTHER_SECTOR = 65541;
		const int OPERATION_SECTOR = 65540;

		GameServer.Server m_server;

		void LoadConfig()
		{
			m_server = GameServer.Server.Start(UnityEngine.Resources.Folder, Path.Combine(m_dataDir, "players"), 0);
			Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(m_server.Url));
			Assert.True(Loaded());
		}

		public new void Dispose()
		{
			meta.SessionStatus.CommandShipLevel = -1;
			net.CYTATEC.reset();
			base.Dispose();
			if (m_server != null)
			{
				m_server.Dispose();
			}
		}

		// Runs frames, about fifty a second of real time, until the condition holds or the seconds are
		// up: the sectors' timers count the server's clock.
		static bool RunForSeconds(Func<bool> condition, double seconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.Elapsed.TotalSeconds < seconds)
			{
				EngineHost.RunFrame();
				Thread.Sleep(20);
			}
			return condition();
		}

		static string SectorState(int sectorId)
		{
			return MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorState(sectorId);
		}

		[Fact]
		public void AnArenaCooldownMovesToItsPendingStateOnceItsTimeHasPassed()
		{
			LoadConfig();
			MetaMap.Init(ConfigManager.config);
			bool ready = false;
			ProcessManager.Init(data => ready = true);
			Assert.True(RunUntil(() => ready, 5));

			long start = TimeUtils.getServerTime();
			Dictionary<string, object> states = new Dictionary<string, object>
			{
				{ ARENA_SECTOR.ToString(), SectorAI.STATE_ARENA_WIN_COOLDOWN + "," + start + ",3" },
				{ OTHER_SECTOR.ToString(), SectorAI.STATE_ARENA_WIN_COOLDOWN + "," + start + ",3600" },
			};
			LoadMetaMap(states);

			Assert.False(MetaMapInstance.Instance.Paused());
			Assert.Equal(SectorAI.STATE_ARENA_WIN_COOLDOWN + "," + start + ",3", SectorState(ARENA_SECTOR));

			CaptureOutput(() => RunForSeconds(() => !SectorState(ARENA_SECTOR).StartsWith(SectorAI.STATE_ARENA_WIN_COOLDOWN + ","), 5));

			string[] moved = SectorState(ARENA_SECTOR).Split(',');
			Assert.Equal(SectorAI.STATE_ARENA_WIN_PENDING_ARENA, moved[0]);
			Assert.True(long.Parse(moved[1]) >= start + 3);
			Assert.Equal(SectorAI.STATE_ARENA_WIN_COOLDOWN + "," + start + ",3600", SectorState(OTHER_SECTOR));
			Assert.Null(EngineHost.LastException);
		}

		[Fact]
		public void AnOperationsUpgradeIsPricedAtItsCurrentLevelsUpgradeCost()
		{
			LoadConfig();
			MetaMap.Init(ConfigManager.config);
			bool ready = false;
			ProcessManager.Init(data => ready = true);
			Assert.True(RunUntil(() => ready, 5));
			LoadMetaMap(new Dictionary<string, object> { { OPERATION_SECTOR.ToString(), SectorAI.STATE_REWARDS } });

			// A tap on the sector opens its menu: the upgrade from level 1 costs level 1's UpgradeCost.
			Assert.Equal(1, MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorLevel(OPERATION_SECTOR));
			MetaMapManager.Instance.sectorObject(OPERATION_SECTOR).SendMessage(SectorAI.CLICKED);
			SectorOptions options = (SectorOptions)UnityEngine.Object.FindObjectOfType(typeof(SectorOptions));
			Assert.Equal(MetaMap.getOperationLevel(OPERATION_SECTOR, 1).UpgradeCost, options.ButtonCosts[0]);
			Assert.NotEqual(MetaMap.getOperationLevel(OPERATION_SECTOR, 2).UpgradeCost, options.ButtonCosts[0]);
		}

		// The meta map scene as its file holds it, with the sectors in the given states; the map is
		// built once MetaMapManager has its prefabs, and each sector's machine starts in the state the
		// meta data holds.
		void LoadMetaMap(Dictionary<string, object> states)
		{
			MetaData.load(new Dictionary<string, object> { { "s", states } }, UserSerialization.ELocation.Home);
			// The player, whose resources the map's HUD shows within the caps of the base's command ship.
			CaptureOutput(() => Player.load(null, UserSerialization.ELocation.Home));
			Settings.Init(ConfigManager.config);
			meta.SessionStatus.CommandShipLevel = 1;
			EngineHost.RegisterScene("MetaScene2", () =>
			{
				// The HUD's resources.
				Transform hud = CoreRulesScene.BuildUi().transform.Find("HUD");
				foreach (string path in new[] { "Label PlayerPhazon", "Label PlayerCredits", "Label PlayerMerits", "XP", "Phazon", "Credits" })
				{
					GameObject widget = new GameObject(path);
					widget.transform.parent = hud;
					widget.AddComponent<UILabel>();
					new GameObject("Slider").AddComponent<UISlider>().transform.parent = widget.transform;
				}
				GameObject terrain = new GameObject("TerrainRoot");
				GameObject terrainCamera = new GameObject("Camera");
				terrainCamera.transform.parent = terrain.transform;
				terrainCamera.AddComponent<Camera>();
				new GameObject("TemperateRoot");
				new GameObject("NavigationRoot").SetActive(false);
				new GameObject("MetaCamera").AddComponent<MetaCamera>();
				new GameObject("MetaMapZoneManager").AddComponent<metaMap.zone.MetaMapZoneManager>();
				new GameObject("Instance").AddComponent<MetaMapInstance>();
				new GameObject("MetaMapManager").AddComponent<MetaMapManager>();
			});
			CaptureOutput(() => { EngineHost.LoadScene("MetaScene2"); EngineHost.RunFrames(10); });
		}

		[Fact]
		public void ARepairTakesTheTimeAndTheCostOfTheMechsTemplateAndEndsWhenItsTimeIsUp()
		{
			LoadConfig();
			MechTemplate.Init(ConfigManager.config);
			MechTemplate template = MechTemplate.getTemplate("mech01_01");
			// Outside the tutorial (its short repairs may be loaded by an earlier test).
			int tutorialStage = Tutorial.RepairTimeOverrideStage;
			Tutorial.RepairTimeOverrideStage = 0;

			// Mech 1 has lost half of its health; mech 2's repair ended a second ago.
			long now = TimeUtils.getServerTime();
			Dictionary<string, object> mechs = new Dictionary<string, object>
			{
				{ "1", new Dictionary<string, object> { { "t", "mech01_01" }, { "d", 500L } } },
				{ "2", new Dictionary<string, object> { { "t", "mech01_01" }, { "d", 200L }, { "rs", now - 61 }, { "re", now - 1 } } },
			};
			Dictionary<string, object> blob = new Dictionary<string, object>
			{
				{ Player.PLAYER_POINTS, 0L },
				{ Player.PLAYER_RESOURCES, new List<object> { 0L, 1000L, 0L } },
				{ Player.PLAYER_MECH_ID, 2L },
				{ Player.PLAYER_MECH_DATA, new Dictionary<string, object> { { "m", mechs } } },
			};
			Player player = null;
			CaptureOutput(() => player = Player.load(blob, UserSerialization.ELocation.Home));
			try
			{
				// 500 of 1000 health lost: per health point and per percent, from the template.
				int credits = (int)Math.Ceiling(template.RepairCostsPerHealth[Player.RESOURCE_CREDITS] * 500 + template.RepairCostsPerPercentage[Player.RESOURCE_CREDITS] * 50);
				Assert.Equal(new[] { 0, credits, 0 }, player.MechData.getRepairCost("1"));

				CaptureOutput(() => player.startRepair(player.MechData.getMech("1"), null, Player.LOCATION_HANGAR_HOME));

				float done = -1f;
				Assert.Equal(template.RepairTime, player.MechData.getRemainingRepairTime("1", ref done));
				Assert.Equal(0f, done);
				Assert.Equal(new[] { 0, 1000 - credits, 0 }, player.resources());
				Assert.True(player.isBeingRepaired("1"));

				bool completed = false;
				CaptureOutput(() => completed = player.updateRepairs());

				Assert.True(completed);
				Assert.False(player.isBeingRepaired("2"));
				Assert.Equal(0f, player.MechData.getDamage("2"));
				Assert.True(player.isBeingRepaired("1"));
				Assert.Equal(500f, player.MechData.getDamage("1"));
			}
			finally
			{
				Player.clearPlayer(UserSerialization.ELocation.Home);
				Tutorial.RepairTimeOverrideStage = tutorialStage;
			}
		}
	}

	// Popups shown through the scene's LayerManager, answered by clicks on their buttons.
	public class PopupRulesTests : EngineTest
	{
		readonly List<string> m_results = new List<string>();
		LayerManager m_layers;

		// The alert prefab as Unity holds it: its labels, and its one-, two- and three-button groups,
		// each button sending its message to the popup (PopupLayer points the targets at it).
		static void ShapeAlertPrefab()
		{
			GameObject prefab = TemplateCache.getTemplate("UI/Game/Alert");
			prefab.transform.Find("Message").GetComponent<UILabel>();
			prefab.transform.Find("Label Header").GetComponent<UILabel>();
			string[][] groups =
			{
				new[] { "1Button", "OnButton01Clicked" },
				new[] { "2Buttons", "OnButton02Clicked", "OnButton03Clicked" },
				new[] { "3Buttons", "OnButton02Clicked", "OnButton03Clicked", "OnButton04Clicked" },
			};
			foreach (string[] group in groups)
			{
				for (int i = 1; i < group.Length; i++)
				{
					Transform button = prefab.transform.Find(group[0] + "/Button0" + i);
					button.Find("Sprite Icon").GetComponent<UISprite>();
					button.GetComponent<UIButton>();
					button.GetComponent<UIButtonMessage>().functionName = group[i];
				}
			}
		}

		PopupLayer Show(PopupLayer.EType type, string data)
		{
			PopupLayer popup = new PopupLayer("Sure?", type, (result, d) => m_results.Add(result + " " + d), data);
			m_layers.addLayer(popup);
			EngineHost.RunFrames(2);
			return popup;
		}

		static bool Click(string path)
		{
			GameObject popup = GameObject.Find("Alert(Clone)");
			return UICamera.Click(popup.transform.Find(path).gameObject);
		}

		void Open()
		{
			EngineHost.RegisterScene("Scene", () => CoreRulesScene.BuildUi());
			EngineHost.LoadScene("Scene");
			NGUIUtils.SceneInit();
			ShapeAlertPrefab();
			m_layers = new LayerManager();
			// No click delay unless a test sets one (the config's may be loaded by an earlier test).
			ClientSettings.PopupButtonBlockDelay = 0f;
		}

		[Fact]
		public void EachButtonAnswersWithItsResultAndTheCallersDataAndClosesThePopup()
		{
			Open();
			string log = CaptureOutput(() =>
			{
				Show(PopupLayer.EType.Ok, "ok");
				Assert.True(Click("1Button/Button01"));
				Show(PopupLayer.EType.YesNo, "yes");
				Assert.True(Click("2Buttons/Button02"));
				Show(PopupLayer.EType.YesNo, "no");
				Assert.True(Click("2Buttons/Button01"));
				Show(PopupLayer.EType.Purchase, "three");
				Assert.True(Click("3Buttons/Button03"));
				EngineHost.RunFrames(2);
			});

			Assert.Equal(new[] { "Ok ok", "Yes yes", "No no", "Three three" }, m_results);
			// The popups and their blurred backgrounds are gone from the windows.
			Assert.Equal(0, GameObject.Find("Windows").transform.childCount);
			Assert.Equal(string.Empty, m_layers.debugString());
			Assert.DoesNotContain("Exception", log);
		}

		[Fact]
		public void ClicksAreIgnoredUntilTheButtonBlockDelayHasRunDown()
		{
			Open();
			float previous = ClientSettings.PopupButtonBlockDelay;
			ClientSettings.PopupButtonBlockDelay = 0.5f;
			try
			{
				Show(PopupLayer.EType.YesNo, "early");
				Assert.True(Click("2Buttons/Button02"));
				Assert.Empty(m_results);

				EngineHost.RunFrames((int)(0.5f / EngineHost.FrameStep) + 1);
				Assert.True(Click("2Buttons/Button02"));
				Assert.Equal(new[] { "Yes early" }, m_results);
			}
			finally
			{
				ClientSettings.PopupButtonBlockDelay = previous;
			}
		}
	}
}
