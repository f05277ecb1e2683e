using System;
using System.Collections.Generic;
using System.IO;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The home base's jobs from the start: building through construction, caps, upgrades, sales,
	// moves and collections kept by the server; walls, support powers, the screens after a rank-up,
	// the in-app store.
	public partial class StartTests
	{
		// Runs the host's commands; each must find what it clicks.
		static void Play(params string[] lines)
		{
			StringWriter output = new StringWriter();
			foreach (string line in lines)
			{
				HostProgram.Execute(line, output);
			}
			Assert.Equal("", output.ToString());
		}

		// A part of the player's stored blob (player, world).
		Dictionary<string, object> Stored(string part)
		{
			return (Dictionary<string, object>)((Dictionary<string, object>)StoredPlayer()["data"])[part];
		}

		// Changes the stored player (its "data") as the server keeps it, for the next start.
		void EditStored(Action<Dictionary<string, object>> edit)
		{
			Dictionary<string, object> stored = StoredPlayer();
			Dictionary<string, object> data = (Dictionary<string, object>)stored["data"];
			edit(data);
			((Dictionary<string, object>)data["player"])["p"] = 0L;
			File.WriteAllText(PlayerFile(), MiniJSON.Json.Serialize(stored));
		}

		static Dictionary<string, object> Structure(Dictionary<string, object> world, long id)
		{
			return ((List<object>)world["o"]).ConvertAll(o => (Dictionary<string, object>)o).Find(o => Convert.ToInt64(o["i"]) == id);
		}

		// The text of the active label at that path.
		static string Text(string path)
		{
			GameObject label = HostProgram.FindByPath(path);
			return label == null ? null : label.GetComponent<UILabel>().text;
		}

		static string StateOf(string path)
		{
			return HostProgram.FindByPath(path).GetComponent<units.StateMachineAI>().StateMachine.CurrentState;
		}

		// The home base loaded and ready for taps, its HUD showing those credits.
		static bool HomeBaseShownWith(string credits)
		{
			WorldInstance world = UnityEngine.Object.FindObjectOfType<WorldInstance>();
			return Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && world != null && world.enabled && Label("Label PlayerCredits") == credits;
		}

		[Fact]
		public void APlacedTurretGoesThroughItsConstructionIsFinishedAtOnceAndTheNextIsRefusedPastTheCap()
		{
			Boot(HomeBaseShown);
			Play("wait 20", "click Tutorial(Clone)/Text Box", "frames 5", "click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)", "frames 5",
				"click ContentView Phone/Table/Item/Image Button", "frames 5", "click Main Camera", "wait 2");
			Assert.Equal("build", StateOf("Turret02_01(Clone)#2"));
			Assert.StartsWith("build,", Structure(Stored("world"), 6)["s"].ToString());

			Play("click Turret02_01(Clone)#2", "frames 5", "click ContextMenu(Clone)/Grid/ui:bypass", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1");
			Assert.Equal("idle", StateOf("Turret02_01(Clone)#2"));
			Assert.Equal("idle,", Structure(Stored("world"), 6)["s"]);
			Assert.True(ClientResources()[2] < 50);
			Assert.Equal(ClientResources(), StoredResources(Stored("player")));

			Play("click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)", "frames 5");
			Assert.Equal("2/2", Text("ContentView Phone/Table/Item/Label Cap 2"));
			Play("click ContentView Phone/Table/Item/Image Button", "wait 1");
			Assert.Equal(utils.Localizer.lookup("notices", "buildmenu_noCap", new Dictionary<string, string> { { "item", "Turret" }, { "cap", "Command ship" } }),
				Text("AlertItem(Clone)/Message"));
		}

		// The command ship's upgrade is kept by the server while it runs; the turret's cap rises once the
		// upgraded ship stands, not before.
		[Fact]
		public void TheCommandShipsUpgradeIsKeptWhileItRunsAndTheTurretCapRisesOnceItStands()
		{
			Boot(HomeBaseShown);
			EditStored(data => ((Dictionary<string, object>)data["player"])["r"] = new List<object> { 5000L, 5000L, 500L });
			Boot(log => HomeBaseShownWith("5,000"));
			Play("wait 20", "click CommandShip01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:upgrade", "wait 1", "click Info(Clone)/2 Buttons/Button Purchase", "wait 2");
			Dictionary<string, object> ship = Structure(Stored("world"), 1);
			Assert.Equal("MainHull02", ((List<object>)Stored("world")["t"])[Convert.ToInt32(ship["t"])]);
			Assert.StartsWith("upgrade,", ship["s"].ToString());
			Assert.Equal(new long[] { 5000, 3000, 500 }, StoredResources(Stored("player")));

			Boot(log => HomeBaseShownWith("3,000"));
			Assert.Equal("upgrade", StateOf("CommandShip02(Clone)"));
			Play("wait 20", "click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)", "frames 5");
			Assert.Equal("1/2", Text("ContentView Phone/Table/Item/Label Cap 2"));

			EditStored(data => Structure((Dictionary<string, object>)data["world"], 1)["s"] = "idle,");
			Boot(log => HomeBaseShownWith("3,000"));
			Play("wait 20", "click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)", "frames 5");
			Assert.Equal("1/4", Text("ContentView Phone/Table/Item/Label Cap 2"));
		}

		// A collection, a sale (for settings.SellPercent of the cost) and a move reach the server, and
		// the next start shows the base and the resources as they were left.
		[Fact]
		public void ACollectionASaleAndAMoveAreKeptByTheServerForTheNextStart()
		{
			Boot(HomeBaseShown);
			Play("wait 20", "click Extractor01(Clone)", "wait 1");
			Assert.Equal("700", Label("Label PlayerPhazon"));
			Assert.StartsWith("mature,", Structure(Stored("world"), 3)["s"].ToString());
			Assert.Equal(new long[] { 700, 1000, 50 }, StoredResources(Stored("player")));

			Play("click Dock01(Clone)", "wait 1", "click Dock01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:sell", "wait 1",
				"click Alert(Clone)/2Buttons/Button02", "wait 1");
			Assert.Null(Structure(Stored("world"), 4));
			Assert.Equal(new long[] { 800, 1300, 50 }, StoredResources(Stored("player")));

			Play("click Turret02_01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:move", "frames 2", "drag 600,440 640,480", "wait 1");
			string moved = Structure(Stored("world"), 5)["p"].ToString();
			Assert.NotEqual("20,0,26,0", moved);

			Boot(log => HomeBaseShownWith("1,300"));
			Assert.Equal(new[] { "extractor01", "hangar01", "MainHull", "turret02_01" }, Structures());
			Assert.Equal("800", Label("Label PlayerPhazon"));
			Assert.Equal("mature", StateOf("Extractor01(Clone)"));
			Vector3 position = HostProgram.FindByPath("Turret02_01(Clone)").transform.position;
			Assert.Equal(moved.Substring(0, moved.LastIndexOf(',')), System.FormattableString.Invariant($"{position.x},{position.y},{position.z}"));
		}

		// A player past the tutorial battles at command rank 3, with resources to spend.
		void RichPlayer(params long[] resources)
		{
			Boot(HomeBaseShown);
			EditStored(data =>
			{
				Dictionary<string, object> player = (Dictionary<string, object>)data["player"];
				player["r"] = new List<object>(Array.ConvertAll(resources, r => (object)r));
				player["cr"] = 3L;
				player["it"] = 0L;
			});
			Boot(log => HomeBaseShownWith(resources[1].ToString("N0")));
			Play("wait 20");
		}

		static Dictionary<string, object> Inventory(Dictionary<string, object> player)
		{
			return (Dictionary<string, object>)player["i"];
		}

		// Walls bought from the store are painted on the ground, upgraded from a wall's menu, one taken
		// back from the wall button's painting, and a destroyed one repaired: the server keeps the
		// walls and the walls held.
		[Fact]
		public void WallsArePaintedUpgradedTakenBackAndRepairedAndTheServerKeepsThem()
		{
			RichPlayer(5000, 5000, 500);
			Play("click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)#3", "frames 5", "click ContentView Phone/Table/Item/Image Button", "wait 1",
				"press 640,480", "frames 3", "press 650,480", "frames 3", "click ContextMenu(Clone)/Grid/ui:exit", "wait 1");
			Dictionary<string, object> walls = (Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)Stored("world")["w"])["w"])["wall01"];
			string[] xs = walls["x"].ToString().Split(',');
			Assert.Equal(2, xs.Length);
			Assert.Equal(8L, Convert.ToInt64(Inventory(Stored("player"))["wall01"]));

			Play("click WallPhysics", "frames 5", "click ContextMenu(Clone)/Grid/ui:upgrade", "wait 1", "click Info(Clone)/2 Buttons/Button Purchase", "wait 2");
			Assert.Equal(1L, Convert.ToInt64(Inventory(Stored("player"))["wall02"]));
			Assert.Equal(new long[] { 5000, 4850, 500 }, StoredResources(Stored("player")));
			Assert.Equal(ClientResources(), StoredResources(Stored("player")));

			Play("click HUD/1 Chat", "wait 1", "click ContextMenu(Clone)/Grid/ui:wallErase", "frames 2", "press 650,480", "frames 3", "click ContextMenu(Clone)/Grid/ui:exit", "wait 1");
			Assert.Equal(9L, Convert.ToInt64(Inventory(Stored("player"))["wall01"]));

			string x = xs[0], y = walls["y"].ToString().Split(',')[0];
			EditStored(data => ((Dictionary<string, object>)data["world"])["dw"] = MiniJSON.Json.Deserialize("{\"v\":1,\"w\":{\"wall01\":{\"x\":\"" + x + "\",\"y\":\"" + y + "\"}}}"));
			Boot(log => HomeBaseShownWith("4,850"));
			Play("wait 20", "click WallPhysics", "frames 5", "click ContextMenu(Clone)/Grid/ui:repair", "wait 1");
			Dictionary<string, object> destroyed = (Dictionary<string, object>)((Dictionary<string, object>)Stored("world")["dw"])["w"];
			Assert.Equal("", ((Dictionary<string, object>)destroyed["wall01"])["x"]);
		}

		// The support centre is built, finished at once, and its screen buys powers into its queue,
		// which the server keeps, until the queue is full.
		[Fact]
		public void TheSupportCentresScreenBuysAPowerIntoItsQueue()
		{
			RichPlayer(5000, 5000, 500);
			Play("click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)#2", "frames 5", "click ContentView Phone/Table/Item(Clone)/Image Button", "frames 5",
				"click Main Camera", "wait 2", "click Support01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:bypass", "wait 1",
				"click AlertItem(Clone)/2Buttons/Button02", "wait 2");
			Assert.Equal("idle", StateOf("Support01(Clone)"));
			Play("click Support01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:enterSupport", "wait 1", "click SupportPowers(Clone)/Table/Card", "wait 1");
			List<object> queue = (List<object>)Stored("player")["pw"];
			Assert.Equal("decoyRig01", ((Dictionary<string, object>)Assert.Single(queue))["t"]);
			PowersData.Status status = new PowersData.Status();
			Player.getPlayer(UserSerialization.ELocation.Home).PowersData.getStatus(status);
			Assert.Equal(new List<int> { (int)PowersData.Type.READY }, status.State);
			Assert.Equal(ClientResources(), StoredResources(Stored("player")));

			// The queue holds two (the support centre's QueueSize): the third is refused.
			Play("click SupportPowers(Clone)/Table/Card", "wait 1", "click SupportPowers(Clone)/Table/Card", "wait 1");
			Assert.Equal(2, ((List<object>)Stored("player")["pw"]).Count);
			Assert.Equal(utils.Localizer.lookup("notices", "supportPower_lockedQueueHeader"), Text("Alert(Clone)/Label Header"));
			Play("click Alert(Clone)/1Button/Button01", "wait 1", "click SupportPowers(Clone)/Button Close", "wait 1");
		}

		// A rank-up's celebration leads to the level-up screen of what the rank unlocks; a pending free
		// item is shown once, and the server hands it over.
		[Fact]
		public void ARankUpShowsItsUnlocksAndAFreeItemIsShownOnceAndHeld()
		{
			RankUpToTheLevelUpScreen();
			Assert.Equal("Support center", Text("LevelUp(Clone)/Grid/Item 1/Label Name"));
			// The texts that the screen holds as keys and turns into strings.
			Assert.Equal(utils.Localizer.lookup("ui", "levelup_continue"), Text("LevelUp(Clone)/Button01/Label"));
			Assert.Equal(utils.Localizer.lookup("ui", "levelup_unlocked"), Text("LevelUp(Clone)/Unlocked Container/Label"));
			Assert.Equal(2L, Convert.ToInt64(Stored("player")["cr"]));
			Play("click LevelUp(Clone)/Button01", "wait 2");

			EditStored(data => ((Dictionary<string, object>)data["player"])["pi"] = "laser01");
			Boot(log => HomeBaseShownWith("6,000"));
			Play("wait 20");
			Assert.Equal(utils.Localizer.lookup("notices", "freeItemHeader"), Text("RankUp(Clone)/Label Header"));
			Assert.False(Stored("player").ContainsKey("pi"));
			Assert.Equal(1L, Convert.ToInt64(Inventory(Stored("player"))["laser01"]));
			Play("click RankUp(Clone)/Button01", "wait 1");
		}

		// Leaving the home base right after a rank-up's screen closes (before its charge-up effect
		// starts, a second later) goes on without fault.
		[Fact]
		public void TheHomeBaseIsLeftRightAfterARankUpsScreenCloses()
		{
			RankUpToTheLevelUpScreen();
			Play("click LevelUp(Clone)/Button01", "frames 2", "click ReviewPrompt(Clone)/ModalWindow_03/Button 1", "frames 2");
			string log = CaptureOutput(() => Play("click Button Attack", "wait 5"));
			Assert.Equal("MetaScene2", Application.loadedLevelName);
			Assert.DoesNotContain("Exception", log);
		}

		// A player with the resources for rank 2 ranks up from the command rank screen, up to the
		// level-up screen of what the rank unlocks.
		void RankUpToTheLevelUpScreen()
		{
			Boot(HomeBaseShown);
			EditStored(data =>
			{
				Dictionary<string, object> player = (Dictionary<string, object>)data["player"];
				player["r"] = new List<object> { 9000L, 9000L, 900L };
				player["it"] = 0L;
				player["t"] = MiniJSON.Json.Deserialize("{\"d\":[2,8,17],\"p\":[]}");
			});
			Boot(log => HomeBaseShownWith("9,000"));
			Play("wait 20", "click HUD/CommandRank Button", "wait 1", "click CommandRanks(Clone)/Button", "wait 3", "click RankUp(Clone)/Button01", "wait 3");
		}

		// The power-cell store opens from the mech bay's power cells (it reads the mech bay): a pack bought
		// there is kept by the server and counted on the mech bay's and the home base's HUD.
		[Fact]
		public void APowerCellPackBoughtFromTheMechBayIsKeptByTheServerAndCounted()
		{
			Boot(HomeBaseShown);
			EditStored(data =>
			{
				Dictionary<string, object> player = (Dictionary<string, object>)data["player"];
				player["r"] = new List<object> { 5000L, 5000L, 500L };
				player["t"] = MiniJSON.Json.Deserialize("{\"d\":[2,8,17],\"p\":[]}");
			});
			Boot(log => HomeBaseShownWith("5,000"));
			Play("wait 20", "click Hangar01(Clone)", "wait 2", "click Nav Bar/Resources/PowerCells", "wait 2",
				"click RepairDrones(Clone)/Scroll View/Table/Power Cell Purchase Set 1", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 2");
			Assert.Equal(5L, Convert.ToInt64(Inventory(Stored("player"))["powerCell"]));
			Assert.Equal(new long[] { 5000, 5000, 480 }, StoredResources(Stored("player")));
			Assert.Equal("5", Text("Nav Bar/Resources/PowerCells/Label"));
			Play("click Nav Bar/Button Close", "wait 2");
			Assert.Equal("5", Text("HUD/PowerCells/Label"));
		}

		// Without the influence to finish a build, the in-app store opens from the purchase screen; its
		// purchase answers unpaid and nothing is given.
		[Fact]
		public void TheInAppStoreOpensForMissingInfluenceAndItsPurchaseAnswersUnpaid()
		{
			RichPlayer(5000, 5000, 0);
			Play("click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)", "frames 5", "click ContentView Phone/Table/Item/Image Button", "frames 5",
				"click Main Camera", "wait 2", "click Turret02_01(Clone)#2", "frames 5", "click ContextMenu(Clone)/Grid/ui:bypass", "wait 1",
				"click Purchase(Clone)/Button", "wait 1");
			Assert.Equal("Influence pack", Text("IAPStore(Clone)/Grid/00 influencePack01/Label Name"));
			Play("click IAPStore(Clone)/Grid/00 influencePack01", "wait 2");
			Assert.Equal("build", StateOf("Turret02_01(Clone)#2"));
			Assert.Equal(0, Player.getPlayer(UserSerialization.ELocation.Home).resources()[2]);
			Assert.Equal(0L, StoredResources(Stored("player"))[2]);
			Play("click IAPStore(Clone)/Button Close", "wait 1");
		}
	}
}
