using System.Collections.Generic;
using System.IO;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// A replay from the defender's log.
	public partial class StartTests
	{
		// A defender whose start takes an invasion's loot (4,000 credits down to 2,500) watches the fight
		// from its log: back home, the HUD and the home player hold the server's 2,500, none of the attacker's.
		[Fact]
		public void TheHomePlayerAfterAReplayFromTheLogIsTheOneTheServerHolds()
		{
			Boot(HomeBaseShown);
			int uid = CYTATEC.instance.getUserId();
			Edit(uid, r =>
			{
				Part(r, "player")["r"] = new List<object> { 4000, 4000, 50 };
				Part(r, "player")[Player.PLAYER_POINTS] = 0;
				r["inbox"] = MiniJSON.Json.Deserialize("[{\"id\":1,\"type\":\"inv\",\"data\":{\"t\":95,\"lr\":[1500,1500],\"cr\":3},\"metadata\":\"c0de\","
					+ "\"from_user_id\":" + (uid + 1) + ",\"from_user_name\":\"Rook\",\"stamp\":" + GameServer.Players.Now() + "}]");
			});
			// The record: the attacker's player (its own resources), the defender's base, a drop and a quit.
			Dictionary<string, object> attacker = Part(Saved(uid), "player");
			attacker["r"] = new List<object> { 9000, 9000, 900 };
			Directory.CreateDirectory(Path.Combine(m_players, "replays"));
			File.WriteAllText(Path.Combine(m_players, "replays", "c0de.json"), MiniJSON.Json.Serialize(new Dictionary<string, object>
			{
				{ "v", 2 }, { "m", new List<object>() }, { "p", attacker }, { "b", Saved(uid)["data"] },
				{ "e", MiniJSON.Json.Deserialize("[[0,\"start\",10,0,10],[1,\"quit\"]]") },
			}));
			Boot(HomeBaseLoaded);
			string log = CaptureOutput(() =>
			{
				Run("click HUD/Popup List/2 Log", "wait 1", "click 000/RungLog/Button04");
				Assert.True(RunUntil(() => Sleep() && Application.loadedLevelName == "CombatScene", 600));
				Assert.True(RunUntil(() => Sleep() && HomeBaseLoaded(null), 1000));
			});
			Assert.Equal(new[] { 2500, 2500, 50 }, Player.getPlayer(UserSerialization.ELocation.Home).resources());
			// The home player after the replay is the home's own, which spends the next fight's power cells.
			Assert.IsType<HomePlayer>(Player.getPlayer(UserSerialization.ELocation.Home));
			Assert.Equal("2,500", Label("Label PlayerCredits"));
			Assert.DoesNotContain("Exception", log);
		}
	}
}
