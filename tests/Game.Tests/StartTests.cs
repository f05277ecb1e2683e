using System;
using System.Collections.Generic;
using System.IO;
using metaMap;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The program's start as the host runs it: the boot scene's intro, LoadingInstance's init batch
	// against the server stand-in, the title screen, then the home base.
	public partial class StartTests : ConfigTest, IDisposable
	{
		readonly string m_players;
		GameServer.Server m_server;

		public StartTests()
		{
			m_players = Path.Combine(m_dataDir, "players");
			m_server = GameServer.Server.Start(UnityEngine.Resources.Folder, m_players, 0);
			Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(m_server.Url));
		}

		public new void Dispose()
		{
			m_server.Dispose();
			CYTATEC.reset();
			UserSerialization.reset();
			base.Dispose();
		}

		// A new run of the program until the condition holds (given the output so far): the engine and
		// the client's session start empty, PlayerPrefs and the server's players stay.
		static string Boot(Func<string, bool> until)
		{
			EngineHost.Reset();
			CYTATEC.reset();
			UserSerialization.reset();
			StringWriter output = new StringWriter();
			TextWriter previous = Console.Out;
			Console.SetOut(output);
			try
			{
				HostProgram.Start(output);
				RunUntil(() => until(output.ToString()), 3000);
			}
			finally
			{
				Console.SetOut(previous);
			}
			return output.ToString();
		}

		// The text of the label of that name (null when there is none); GameObject.Find would make a
		// placeholder of a missing one.
		static string Label(string name)
		{
			foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
			{
				if (label.name == name)
				{
					return label.text;
				}
			}
			return null;
		}

		// The text of the label of that name under the object of the given name.
		static string Label(string name, string parent)
		{
			foreach (UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
			{
				if (label.name == name && label.transform.parent != null && label.transform.parent.name == parent)
				{
					return label.text;
				}
			}
			return null;
		}

		static bool Sleep()
		{
			System.Threading.Thread.Sleep(5);
			return true;
		}

		static bool HomeBaseShown(string log)
		{
			return Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") == "1,000";
		}

		static string[] Structures()
		{
			List<string> structures = new List<string>();
			foreach (StoredDataModule data in UnityEngine.Object.FindObjectsOfType(typeof(StoredDataModule)))
			{
				structures.Add(data.Template);
			}
			structures.Sort();
			return structures.ToArray();
		}

		[Fact]
		public void TheBootSceneLogsInANewPlayerThenTheSameOneAndLoadsItsHomeBase()
		{
			string[] startingBase = { "dock01", "extractor01", "hangar01", "MainHull", "turret02_01" };
			Boot(HomeBaseShown);
			Assert.True(HomeBaseShown(null));
			Assert.True(LoadingInstance.isInitComplete());
			int uid = CYTATEC.instance.getUserId();
			Assert.True(uid > 0);
			Assert.Equal(uid, PlayerPrefs.GetInt(CYTATEC.PREF_USER_ID));
			Assert.Equal(new[] { uid + ".json" }, Array.ConvertAll(Directory.GetFiles(m_players), Path.GetFileName));
			Assert.Equal(startingBase, Structures());
			Assert.Equal("500", Label("Label PlayerPhazon"));
			Assert.Null(Label("Label Header"));

			Boot(HomeBaseShown);
			Assert.True(HomeBaseShown(null));
			Assert.Equal(uid, CYTATEC.instance.getUserId());
			Assert.Single(Directory.GetFiles(m_players));
			Assert.Equal(startingBase, Structures());
		}

		// A new player with its first rig from the hangar attacks from the home base: the tutorial's first
		// battle against the target's base, the rig deployed by a tap on the deploy zone, the fight until
		// its time is up (made short), the end screen and the reward screen, then the same home base again.
		[Fact]
		public void TheAttackButtonTakesANewPlayerThroughTheTutorialBattleAndBackToTheSameHomeBase()
		{
			string[] startingBase = { "dock01", "extractor01", "hangar01", "MainHull", "turret02_01" };
			Boot(HomeBaseShown);
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 1",
				"click Empty/Button Market", "wait 1", "click Market/Scroll View/Grid/Panel", "click AlertItem(Clone)/2Buttons/Button02",
				"wait 2", "click Nav Bar/Button Close", "wait 1" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.Single(Player.getPlayer(UserSerialization.ELocation.Home).getAvailableMechs(false, false));
			float seconds = settings.Settings.CombatTimerSeconds;
			settings.Settings.CombatTimerSeconds = 5f;
			try
			{
				StringWriter commands = new StringWriter();
				string log = CaptureOutput(() =>
				{
					// The attack button answers once the base has loaded.
					Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<WorldInstance>().enabled, 400));
					HostProgram.Execute("click Button Attack", commands);
					Assert.True(RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType(typeof(GameObject)), o => o.name == "DeployZone(Clone)"), 400));
					Assert.Equal("CombatScene", Application.loadedLevelName);
					HostProgram.Execute("press DeployZone(Clone)", commands);
					Assert.True(RunUntil(() => Label("Label Title") == "Defeat", 3000));
					Assert.True(RunUntil(() => Label("TitleLabel") == "Defeat", 400));
					HostProgram.Execute("click TapToContinueLabel", commands);
					EngineHost.RunFrames(5);
					HostProgram.Execute("click TapToContinueLabel", commands);
					// The base has loaded again: its HUD shows the credits left after the rig was bought.
					Assert.True(RunUntil(() => Application.loadedLevelName == "WorldScene" && Label("Label PlayerCredits") == "200"
						&& UnityEngine.Object.FindObjectOfType<WorldInstance>().enabled, 400));
				});
				Assert.Equal("", commands.ToString());
				Assert.DoesNotContain("Exception", log);
				Assert.Equal(startingBase, Structures());
				// The battle was lost, so it is still the first one to win.
				Assert.Equal(0, settings.Tutorial.currentIndex(Player.getPlayer(UserSerialization.ELocation.Home).InitialTargets));
			}
			finally
			{
				settings.Settings.CombatTimerSeconds = seconds;
			}
		}

		[Fact]
		public void APlayerWithNoTutorialBattleLeftGoesToTheMetaMapScansASectorUpgradesAnOperationAndComesBackHome()
		{
			Boot(HomeBaseShown);
			// The tutorial's battles are won: their bits are cleared in the player's state.
			string file = Path.Combine(m_players, CYTATEC.instance.getUserId() + ".json");
			Dictionary<string, object> player = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			((Dictionary<string, object>)((Dictionary<string, object>)player["data"])["player"])[Player.PLAYER_INITIAL_TARGETS] = 0;
			// The first zone's enemy sectors are claimed, but for the unscanned one.
			Dictionary<string, object> claimed = new Dictionary<string, object> { { "65538", "c" }, { "65543", "c" }, { "65544", "c" } };
			((Dictionary<string, object>)player["data"])["meta"] = new Dictionary<string, object> { { "s", claimed } };
			File.WriteAllText(file, MiniJSON.Json.Serialize(player));
			Boot(HomeBaseShown);
			Assert.Equal(0, Player.getPlayer(UserSerialization.ELocation.Home).InitialTargets);

			StringWriter output = new StringWriter();
			HostProgram.Execute("click Button Attack", output);
			Assert.True(RunUntil(() => Application.loadedLevelName == "MetaScene2" && HostProgram.FindByPath("Sectors/Sector X:11 Y:7") != null, 600));

			// The unscanned sector's menu sends the scan to the server.
			HostProgram.Execute("click Sectors/Sector X:11 Y:7", output);
			EngineHost.RunFrames(3);
			Assert.Equal("Scan", Label("Label", "Button 1"));
			HostProgram.Execute("click SectorContextMenu(Clone)/Table/Button 1", output);
			Assert.True(RunUntil(() => Sleep() && MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorState(65539).StartsWith(SectorAI.STATE_SCANNING + ","), 1000));
			Assert.Contains("\"65539\":\"" + SectorAI.STATE_SCANNING + ",", File.ReadAllText(file));

			// The mine's upgrade window takes its price once the whole zone is held (the scanned sector
			// claimed too); once the upgrade's time is up the mine runs at its next level.
			MetaData.getMetaData(UserSerialization.ELocation.Home).setSectorState(65539, SectorAI.STATE_CLAIMED);
			HostProgram.Execute("click Sectors/Sector X:9 Y:6", output);
			EngineHost.RunFrames(3);
			HostProgram.Execute("click SectorContextMenu(Clone)/Table/Button 1", output);
			EngineHost.RunFrames(3);
			HostProgram.Execute("click InfoVertical(Clone)/Button Purchase 2", output);
			// The server's answers come in real time, the upgrade's ten minutes by frames.
			Assert.True(RunUntil(() => Sleep() && File.ReadAllText(file).Contains("\"r\":[500,500,50]"), 1000));
			RunUntil(() => false, 12100);
			Assert.True(RunUntil(() => Sleep() && MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorLevel(65540) == 2, 1000));
			Assert.Contains("\"65540\":2", File.ReadAllText(file));

			// The home sector's menu leads back to the home base, with its structures.
			HostProgram.Execute("click Sectors/Sector X:10 Y:6", output);
			EngineHost.RunFrames(3);
			HostProgram.Execute("click SectorContextMenu(Clone)/Table/Button 1", output);
			Assert.True(RunUntil(() => Application.loadedLevelName == "WorldScene" && Label("Label PlayerCredits") == "500", 600));
			EngineHost.RunFrames(5);
			Assert.Equal(new[] { "dock01", "extractor01", "hangar01", "MainHull", "turret02_01" }, Structures());
			Assert.Equal("", output.ToString());
		}

		[Fact]
		public void InitUserShowsTheFatalWhenTheServerAnswersTheReadOfThePlayerWithAnError()
		{
			// A player whose stored state the server has lost: the login and the store's items are
			// answered, the read of the player is refused.
			bool created = false;
			CYTATEC.instance.OnInitSuccess = data => created = true;
			CYTATEC.instance.init();
			Assert.True(RunUntil(() => created, 200));
			string file = Path.Combine(m_players, CYTATEC.instance.getUserId() + ".json");
			Dictionary<string, object> player = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			player.Remove("data");
			File.WriteAllText(file, MiniJSON.Json.Serialize(player));

			string log = Boot(output => output.Contains("InitUser failed") && Label("Label Header") != null);
			Assert.Contains("Crash: InitUser failed: code=" + CYTATEC.ERROR_MALFORMED_REQUEST, log);
			Assert.Contains("[Stats] init_failed.InitUser +1", log);
			Assert.DoesNotContain("init_failed.InitShop", log);
			Assert.Equal(utils.Localizer.lookup("internal", "fatal_clientDisabledHeader"), Label("Label Header"));
			EngineHost.RunFrames(40);
			Assert.False(LoadingInstance.isInitComplete());
			Assert.Equal("TitleScene", Application.loadedLevelName);
		}

		// A tap on the hangar opens the mech bay, whose grid offers the hangar slot to buy, then its
		// market a mech for the slot; the server keeps both, and closing goes back to the base.
		[Fact]
		public void TheHangarOpensTheMechBayWhereAHangarSlotThenAMechAreBought()
		{
			Boot(HomeBaseShown);
			Func<string, bool> run = line => HostProgram.Execute(line, TextWriter.Null);
			run("click Hangar01(Clone)");
			EngineHost.RunFrames(20);
			world.ui.mechbay.MechBayController bay = world.ui.mechbay.MechBayController.Instance;
			Assert.IsType<world.ui.mechbay.HangarSlot>(bay.MechGrid.currentSlot());
			run("click Hangar(Clone)/Hangar/Button Buy");
			run("wait 1");
			run("click Empty/Button Market");
			run("wait 1");
			run("click Market/Scroll View/Grid/Panel");
			run("click AlertItem(Clone)/2Buttons/Button02");
			run("wait 2");
			Assert.Equal("mech01_01", bay.MechGrid.getAt(0).Template.Id);
			Assert.Equal(200, Player.getPlayer(UserSerialization.ELocation.Home).getResource(1));
			run("click Nav Bar/Button Close");
			run("wait 1");
			Assert.Null(world.ui.mechbay.MechBayController.Instance);

			string file = Path.Combine(m_players, CYTATEC.instance.getUserId() + ".json");
			Dictionary<string, object> stored = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			Dictionary<string, object> player = (Dictionary<string, object>)((Dictionary<string, object>)stored["data"])["player"];
			Assert.Equal("1", ((Dictionary<string, object>)player["i"])["hangar01"].ToString());
			Dictionary<string, object> mech = (Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)player["md"])["m"])["1"];
			Assert.Equal("mech01_01", mech["t"]);
		}

		// A new player's turret from the build menu, placed with a tap on the ground: it is bought as
		// it is placed, and on the next start the base holds it, the credits are what was paid and the
		// tutorial's build menu text (done) does not come back.
		[Fact]
		public void ATurretPlacedFromTheBuildMenuIsBoughtAndStandsInTheBaseOnTheNextStart()
		{
			Boot(HomeBaseShown);
			string text = utils.Localizer.lookup("tutorial:buildMenuUnlocked");
			Func<bool> shown = () => Array.Exists(UnityEngine.Object.FindObjectsOfType(typeof(UILabel)), label => ((UILabel)label).text == text);
			Assert.True(RunUntil(shown, 1000));
			foreach (string line in new[] { "click Tutorial(Clone)/Text Box", "click HUD/Button Shop", "click TabBar/Table/Tab(Clone)",
				"click ContentView Phone/Table/Item/Image Button", "click Main Camera" })
			{
				HostProgram.Execute(line, TextWriter.Null);
				EngineHost.RunFrames(5);
			}
			Assert.Equal("750", Label("Label PlayerCredits"));

			string[] built = { "dock01", "extractor01", "hangar01", "MainHull", "turret02_01", "turret02_01" };
			Assert.Equal(built, Structures());
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			EngineHost.RunFrames(200);
			Assert.Equal("750", Label("Label PlayerCredits"));
			Assert.Equal(built, Structures());
			Assert.False(shown());
		}
	}
}
