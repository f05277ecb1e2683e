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
	}
}
