using System;
using System.Collections.Generic;
using net;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Replays watched and shared from the log, as the host runs them against the server stand-in.
	public partial class StartTests
	{
		static object Answer(ResponsePromise promise)
		{
			object answer = null;
			promise.onSuccess = data => answer = data;
			Assert.True(RunUntil(() => answer != null, 400));
			return answer;
		}

		// A defender in an alliance shares its invasion's replay from the log: No shares nothing, Yes shares it
		// with the text written. The other member finds it in its log on its next start, whose Replay asks the
		// server for that replay (which it no longer keeps: the notice says so).
		[Fact]
		public void ADefenderSharesItsInvasionsReplayWithItsAllianceAndAMemberWatchesItFromItsLog()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				int member = CYTATEC.instance.getUserId();
				string password = PlayerPrefs.GetString(CYTATEC.PREF_PASSWORD);
				string alliance = world.alliance.Alliance.load(Answer(rpc.Alliance.create("IRN", "Iron", null))).Info.Id;

				PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
				Boot(HomeBaseShown);
				int defender = CYTATEC.instance.getUserId();
				Answer(rpc.Alliance.join(alliance, defender));
				Edit(defender, r => r["inbox"] = MiniJSON.Json.Deserialize("[{\"id\":1,\"type\":\"inv\",\"data\":{\"t\":95,\"lr\":[120,40],\"cr\":3}," +
					"\"metadata\":\"c0de\",\"from_user_id\":" + member + ",\"from_user_name\":\"Rook\",\"stamp\":" + GameServer.Players.Now() + "}]"));
				Boot(HomeBaseLoaded);
				// the player's alliance, read at the start, gives the row its Share
				Assert.True(RunUntil(() => world.alliance.Alliance.PlayerAlliance != null, 400));
				Run("click HUD/Popup List/2 Log", "wait 1", "click 000/RungLog/Button03", "wait 1", "click AlertItem(Clone)/2Buttons/Button01", "wait 1",
					"click 000/RungLog/Button03", "wait 1", "type AlertItem(Clone)/Chat Input Watch them fall", "click AlertItem(Clone)/2Buttons/Button02");
				Assert.True(RunUntil(() => Sleep() && Saved(member)?.ContainsKey("inbox") == true, 400));
				Dictionary<string, object> shared = (Dictionary<string, object>)Assert.Single((List<object>)Saved(member)["inbox"]);
				Assert.Equal(new object[] { "replay", "c0de", "Watch them fall", (long)defender },
					new[] { shared["type"], shared["metadata"], shared["message"], ((Dictionary<string, object>)shared["data"])["i"] });
				Assert.False(Saved(defender).ContainsKey("inbox") && ((List<object>)Saved(defender)["inbox"]).Exists(e => ((Dictionary<string, object>)e)["type"].ToString() == "replay"));

				PlayerPrefs.SetInt(CYTATEC.PREF_USER_ID, member);
				PlayerPrefs.SetString(CYTATEC.PREF_PASSWORD, password);
				Boot(HomeBaseLoaded);
				Run("click HUD/Popup List/2 Log", "wait 1");
				Assert.Equal("Replay", Label("Label Header", "000"));
				Assert.Equal("Watch them fall", Label("Label Desc", "000"));
				Run("click 000/RungLog/Button04");
				Assert.True(RunUntil(() => Sleep() && Label("Message") == "This replay is no longer available.", 400));
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
