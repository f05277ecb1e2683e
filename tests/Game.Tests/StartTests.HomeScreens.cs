using System;
using System.Collections.Generic;
using System.IO;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The home base's screens from the start: the inbox's rows by type, objectives, settings.
	public partial class StartTests
	{
		string PlayerFile()
		{
			return Path.Combine(m_players, CYTATEC.instance.getUserId() + ".json");
		}

		Dictionary<string, object> StoredPlayer()
		{
			return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(PlayerFile()));
		}

		// The player's state in the server's file ("data"/"player"), changed by edit when given.
		Dictionary<string, object> StoredState(Action<Dictionary<string, object>, Dictionary<string, object>> edit = null)
		{
			Dictionary<string, object> stored = StoredPlayer();
			Dictionary<string, object> player = (Dictionary<string, object>)((Dictionary<string, object>)stored["data"])["player"];
			if (edit != null)
			{
				edit(stored, player);
				File.WriteAllText(PlayerFile(), MiniJSON.Json.Serialize(stored));
			}
			return player;
		}

		// A start of the player past the build menu's tutorial step, with the resources given.
		void BootPastTheBuildMenu(string resources, int commandRank, Action<Dictionary<string, object>, Dictionary<string, object>> edit = null)
		{
			Boot(HomeBaseShown);
			StoredState((stored, player) =>
			{
				player["t"] = MiniJSON.Json.Deserialize("{\"d\":[2,107,106,46],\"p\":[]}");
				player["r"] = MiniJSON.Json.Deserialize(resources);
				player["cr"] = (long)commandRank;
				player["p"] = 0L;
				if (edit != null)
				{
					edit(stored, player);
				}
			});
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			EngineHost.RunFrames(30);
		}

		// The text of the label on the inbox row's rung (the row's children as the handlers find them).
		static string RowLabel(string row, string rung, string label)
		{
			GameObject inbox = ((InboxController)UnityEngine.Object.FindObjectOfType(typeof(InboxController))).gameObject;
			Transform rungObject = utils.UnityUtils.getTransform(utils.UnityUtils.getTransform(inbox, row).gameObject, rung);
			return rungObject.gameObject.activeSelf ? ((UILabel)utils.UnityUtils.getTransform(rungObject.gameObject, label).GetComponent(typeof(UILabel))).text : null;
		}

		// The inbox builds each row with the handler of its type: an invasion on the log's rung with
		// its replay, a challenge with the challenger's card, a message that is deleted, here and on
		// the server.
		[Fact]
		public void TheInboxShowsAnInvasionAChallengeAndAMessageEachWithItsButtons()
		{
			Boot(HomeBaseShown);
			Dictionary<string, object> stored = StoredPlayer();
			long now = GameServer.Players.Now();
			stored["inbox"] = MiniJSON.Json.Deserialize("[" +
				"{\"id\":1,\"type\":\"message\",\"data\":{\"message\":\"Good fight\"},\"from_user_id\":10001,\"from_user_name\":\"Rook\",\"stamp\":" + (now - 60) + "}," +
				"{\"id\":2,\"type\":\"chl\",\"data\":{\"i\":10001,\"n\":\"Rook\",\"cr\":3},\"from_user_id\":10001,\"from_user_name\":\"Rook\",\"stamp\":" + (now - 50) + "}," +
				"{\"id\":3,\"type\":\"inv\",\"data\":{\"t\":95,\"lr\":[120,40],\"cr\":3},\"metadata\":\"\",\"from_user_id\":10001,\"from_user_name\":\"Rook\",\"stamp\":" + (now - 40) + "}]");
			((Dictionary<string, object>)((Dictionary<string, object>)stored["data"])["player"])["in"] = MiniJSON.Json.Deserialize("{\"d\":[3]}");
			File.WriteAllText(PlayerFile(), MiniJSON.Json.Serialize(stored));
			Boot(HomeBaseShown);

			Func<string, bool> run = line => HostProgram.Execute(line, TextWriter.Null);
			run("click Popup List/2 Log");
			EngineHost.RunFrames(5);
			Assert.Equal("Replay", RowLabel("000", "RungLog", "Button04"));
			Assert.Equal("-120", RowLabel("000", "RungLog", "Label Phazon"));
			Assert.Null(RowLabel("000", "RungMessage", "Label PlayerName"));
			Assert.Equal("Player", RowLabel("001", "RungLog", "Button04"));
			Assert.Equal("Rook", RowLabel("001", "RungLog", "Label PlayerName"));
			Assert.Equal("Rook:Good fight", RowLabel("002", "RungMessage", "Label PlayerName"));
			Assert.Equal("Delete", RowLabel("002", "RungMessage", "Button04"));

			run("click 002/RungMessage/Button04");
			run("wait 2");
			Assert.Null(Label("Label PlayerName", "RungMessage"));
			Assert.Equal(new object[] { 2L, 3L }, ((List<object>)StoredPlayer()["inbox"]).ConvertAll(m => ((Dictionary<string, object>)m)["id"]).ToArray());
		}

		// A done objective's tap on the HUD collects its reward (giveRewards, then objectives/complete,
		// whose resources match); the server keeps it collected, and the next start offers the next one.
		[Fact]
		public void ADoneObjectiveIsCollectedFromTheHudAndStaysCollectedOnTheNextStart()
		{
			Boot(HomeBaseShown);
			Dictionary<string, object> stored = StoredPlayer();
			((Dictionary<string, object>)((Dictionary<string, object>)stored["data"])["player"])["ob"] = MiniJSON.Json.Deserialize("{\"1\":\"done\"}");
			File.WriteAllText(PlayerFile(), MiniJSON.Json.Serialize(stored));
			Boot(HomeBaseShown);
			Assert.Equal(utils.Localizer.lookup("ui:objectiveCollect"), Label("Label Desc", "Objective"));

			HostProgram.Execute("click HUD/Objective", TextWriter.Null);
			HostProgram.Execute("wait 2", TextWriter.Null);
			Assert.Equal("1,200", Label("Label PlayerCredits"));
			Assert.Equal(utils.Localizer.lookup("objectives:upgradeCommandShip"), Label("Label Name", "Objective"));
			Dictionary<string, object> player = (Dictionary<string, object>)((Dictionary<string, object>)StoredPlayer()["data"])["player"];
			Assert.Equal("collect", ((Dictionary<string, object>)player["ob"])["1"]);
			Assert.Equal(1200L, Convert.ToInt64(((List<object>)player["r"])[1]));

			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") == "1,200");
			Assert.Equal(utils.Localizer.lookup("objectives:upgradeCommandShip"), Label("Label Name", "Objective"));
		}

		// A held defence's rewards show in the attack log at the next start; closing it pays the merits
		// that the invasion left pending, and the server keeps them.
		[Fact]
		public void AHeldDefencesMeritsShowInTheAttackLogAndAreCollectedWhenItCloses()
		{
			long now = GameServer.Players.Now();
			BootPastTheBuildMenu("[500,1000,50]", 1, (stored, player) => stored["inbox"] = MiniJSON.Json.Deserialize(
				"[{\"id\":1,\"type\":\"inv\",\"data\":{\"t\":60,\"m\":2,\"cr\":1,\"k\":\"\"},\"metadata\":\"\",\"from_user_id\":10001,\"from_user_name\":\"Rook\",\"stamp\":" + now + "}]"));
			Assert.Equal(utils.Localizer.lookup("merit:defenseHeld"), Label("Label Name", "Item"));
			Assert.Equal("10", Label("Label Reward", "Item"));
			HostProgram.Execute("click AttackLog(Clone)/Button Close", TextWriter.Null);
			HostProgram.Execute("wait 2", TextWriter.Null);
			Assert.Equal(60, Player.getPlayer(UserSerialization.ELocation.Home).getResource(Player.RESOURCE_INFLUENCE));
			Dictionary<string, object> saved = StoredState();
			Assert.Equal(60L, Convert.ToInt64(((List<object>)saved["r"])[2]));
			Assert.Empty((Dictionary<string, object>)((Dictionary<string, object>)saved["in"])["p"]);
		}

		// A rank-up's Continue leads to the rating prompt (the session turns it on), and the rank's
		// reminder is scheduled on the device.
		[Fact]
		public void ARankUpSchedulesItsReminderAndItsContinueShowsTheRatingPrompt()
		{
			BootPastTheBuildMenu("[5000,5000,500]", 2);
			string log = CaptureOutput(() =>
			{
				foreach (string line in new[] { "click HUD/CommandRank Button", "frames 10", "click CommandRanks(Clone)/Button", "wait 2", "click RankUp(Clone)/Button01", "wait 3" })
				{
					HostProgram.Execute(line, TextWriter.Null);
				}
			});
			Assert.Contains("LocalNotifications.schedule(2::0, " + utils.Localizer.lookup("notices:reminderUpgrade"), log);
			Assert.Equal(utils.Localizer.lookup("notices:rateGame_rateHeader"), Label("Label Header", "ModalWindow_03"));
			Assert.Equal(3L, Convert.ToInt64(StoredState()["cr"]));
		}

		// The session's promotion shows on the HUD, whose tap opens its popup.
		[Fact]
		public void ThePromotionOfTheSessionOpensItsPopupFromTheHud()
		{
			BootPastTheBuildMenu("[500,1000,50]", 1);
			HostProgram.Execute("click AnchorTopRight/Promo", TextWriter.Null);
			EngineHost.RunFrames(5);
			Assert.Equal("Spring rig sale", Label("Label Title", "PromoPopup(Clone)"));
		}

		// Signing in to Play Games from the settings links the account on the server; signing out
		// keeps the link.
		[Fact]
		public void SigningInToPlayGamesFromTheSettingsLinksTheAccount()
		{
			BootPastTheBuildMenu("[500,1000,50]", 1);
			foreach (string line in new[] { "click HUD/Button Settings", "frames 5", "click Google/Button", "wait 2" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.True(Platform.PlayGameServicesManager.linked);
			Assert.Equal("gpgs-local", StoredPlayer()["gpgs_id"]);
			foreach (string line in new[] { "click AlertItem(Clone)/1Button/Button01", "wait 1", "click HUD/Button Settings", "frames 5", "click Google/Button", "frames 5" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.False(Platform.PlayGameServicesManager.loggedIn);
		}

		// A second player linking a Play Games account that another player holds is refused; its next
		// start, signed in, offers to sign out, and after that Yes the next start offers nothing.
		[Fact]
		public void ThePlayGamesOverwritePromptShowsOnASignedInDeviceAndNotAfterItsYes()
		{
			BootPastTheBuildMenu("[500,1000,50]", 1);
			Run("click HUD/Button Settings", "frames 5", "click Google/Button", "wait 2", "click AlertItem(Clone)/1Button/Button01", "wait 1");
			string owner = StoredPlayer()["name"].ToString();
			PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
			BootPastTheBuildMenu("[500,1000,50]", 1);
			Run("click Alert(Clone)/2Buttons/Button02", "wait 2");
			Assert.True(StoredPlayer().ContainsKey("gpgs_prompt"));

			Boot(log => HomeBaseShown(log) && !string.IsNullOrEmpty(Label("Message", "Alert(Clone)")));
			Assert.Equal(utils.Localizer.lookup("notices", "gPlayOverwritePrompt", utils.Localizer.sub("name", owner)), Label("Message", "Alert(Clone)"));
			Run("wait 1", "click Alert(Clone)/2Buttons/Button02", "wait 1");
			Assert.False(Platform.PlayGameServicesManager.loggedIn);
			Boot(HomeBaseShown);
			EngineHost.RunFrames(30);
			Assert.Null(Label("Message", "Alert(Clone)"));
		}

		// The objective's "show me" points at its structure: the turret's menu opens as a tap opens it.
		[Fact]
		public void TheObjectivesShowMeOpensTheMenuOfItsStructure()
		{
			Boot(HomeBaseShown);
			HostProgram.Execute("click HUD/Objective", TextWriter.Null);
			EngineHost.RunFrames(5);
			Assert.True(ContextMenuController.isMenuOpen(typeof(UpgradableStructureContextMenu)));
			Assert.Equal(settings.ObjectTemplate.getTemplate("turret02_01").Name, Label("Label Title", "ContextMenu(Clone)"));
		}

		// Rename is locked until the tutorial's name step is done; then an empty name is refused and a
		// new one is bought for the rename's influence, kept by the server. The music's volume set on
		// the settings' slider is kept for the next start.
		[Fact]
		public void RenameOpensWithTheTutorialStepAndTheVolumeIsKept()
		{
			Boot(HomeBaseShown);
			HostProgram.Execute("click HUD/Button Settings", TextWriter.Null);
			EngineHost.RunFrames(5);
			HostProgram.Execute("click Username/Button", TextWriter.Null);
			EngineHost.RunFrames(3);
			Assert.Null(Label("Message", "Alert(Clone)"));

			BootPastTheBuildMenu("[500,1000,300]", 1);
			foreach (string line in new[] { "click HUD/Button Settings", "frames 5", "slide Music/Slider 0.3", "click Username/Button", "frames 3" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.Equal(utils.Localizer.lookup("notices:nameEntryEmptyError"), Label("Message", "Alert(Clone)"));
			foreach (string line in new[] { "type Username/Label Name Iron Rook", "click Username/Button", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 2" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.Equal("Iron Rook", StoredPlayer()["name"]);
			Assert.Equal(200L, Convert.ToInt64(((List<object>)StoredState()["r"])[2]));

			global.Options.MusicVolume = 1f;
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive());
			Assert.Equal(0.3f, global.Options.MusicVolume);
		}

		// A transfer code obtained in the settings is refused on its own account's device; redeemed on a
		// second device, that device's next start is the account's.
		[Fact]
		public void ARedeemedTransferCodeMakesTheNextStartThatAccount()
		{
			Boot(HomeBaseShown);
			int owner = CYTATEC.instance.getUserId();
			Run("click HUD/Button Settings", "frames 5", "click Obtain/Button Obtain", "wait 1");
			string code = Label("Label Code", "Obtain");
			string[] redeem = { "type Redeem/Label Code " + code, "click Redeem/Button", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1" };
			Run(redeem);
			Assert.Equal(utils.Localizer.lookup("ui", "transfer_collision_self", utils.Localizer.sub("transfer_player_name", StoredPlayer()["name"].ToString())),
				Label("Message", "Alert(Clone)"));

			PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
			Boot(HomeBaseShown);
			Assert.NotEqual(owner, CYTATEC.instance.getUserId());
			Run("click HUD/Button Settings", "frames 5");
			Run(redeem);
			Assert.True(RunUntil(() => Sleep() && HomeBaseShown(null), 2000));
			Assert.Equal(owner, CYTATEC.instance.getUserId());
			Assert.Equal(owner, PlayerPrefs.GetInt(CYTATEC.PREF_USER_ID));
		}

		// The animation viewer's scene, started by name once the boot has loaded the game's data, shows
		// its mech and turns it.
		[Fact]
		public void TheAnimationViewersSceneStartsByNameAndTurnsItsMech()
		{
			Environment.SetEnvironmentVariable("GAME_START_SCENE", "AnimTestScene");
			try
			{
				Boot(log => Application.loadedLevelName == "AnimTestScene");
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_START_SCENE", null);
			}
			EngineHost.RunFrames(2);
			GameObject mech = HostProgram.FindByPath("Mech03(Clone)");
			Quaternion before = mech.transform.rotation;
			EngineHost.RunFrames(30);
			Assert.NotEqual(before, mech.transform.rotation);
		}
	}
}
