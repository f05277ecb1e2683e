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
	// Issue 38's line-up after its repairs.
	public partial class StartTests
	{
		// With power cells off, the first rig repairing and the second destroyed: Continue asks to
		// repair them for a price, Yes takes that price, the cards show the rigs healthy and Continue
		// opens the loadout.
		[Fact]
		public void TheLineUpsCardsShowTheRigsRepairedAfterItsRepairs()
		{
			Environment.SetEnvironmentVariable("GAME_POWER_CELLS", "0");
			try
			{
				Boot(HomeBaseShown);
				int uid = CYTATEC.instance.getUserId();
				Dictionary<string, object> enemy = Saved(uid);
				enemy["id"] = uid + 1;
				File.WriteAllText(Path.Combine(m_players, (uid + 1) + ".json"), MiniJSON.Json.Serialize(enemy));
				long now = GameServer.Players.Now();
				Edit(uid, r =>
				{
					Dictionary<string, object> player = Part(r, "player");
					player[Player.PLAYER_INITIAL_TARGETS] = 0;
					player[Player.PLAYER_INVENTORY] = new Dictionary<string, object> { { "hangar01", 1 }, { "hangar02", 1 } };
					player[Player.PLAYER_MECH_DATA] = MiniJSON.Json.Deserialize("{\"m\":{\"1\":{\"t\":\"mech01_01\",\"d\":700,\"rs\":" + (now - 10) + ",\"re\":" + (now + 3000) + ",\"l\":{\"1\":\"laser01\"}},"
						+ "\"2\":{\"t\":\"mech01_01\",\"d\":1000,\"l\":{\"1\":\"laser01\"}}},\"o\":[\"1\",\"2\"]}");
					player[Player.PLAYER_TUTORIAL] = new Dictionary<string, object> { { "d", new List<object> { 2, 8, 17, 40, 41, 42, 43, 44 } }, { "p", new List<object>() } };
					((Dictionary<string, object>)r["data"])["meta"] = new Dictionary<string, object>
					{
						{ "s", new Dictionary<string, object> { { "65539", SectorAI.STATE_ENEMY + "," + now + ",0," + (uid + 1) } } },
					};
				});
				Boot(HomeBaseShown);
				Run("click Button Attack");
				Assert.True(RunUntil(() => HostProgram.FindByPath("Sectors/Sector X:11 Y:7") != null, 600));
				Run("click Sectors/Sector X:11 Y:7", "frames 3", "click SectorContextMenu(Clone)/Table/Button 1");
				Assert.True(RunUntil(() => Sleep() && Label("Label", "Button Attack") == "Attack", 1000));
				Run("click HUD/Button Attack");
				Assert.True(RunUntil(() => HostProgram.FindByPath("PVP/Button Loadout") != null, 400));
				Run("wait 1");
				Assert.Equal("Repairing", Label("Label Status", "Hangar Slot0"));
				Assert.Equal("Critical", Label("Label Status", "Hangar Slot FTUE"));
				Run("click PVP/Button Loadout", "wait 1");
				string message = Label("Message", "AlertItem(Clone)");
				Assert.StartsWith("Some of your rigs are damaged or repairing. Repair them now for ", message);
				int price = int.Parse(message.Split(' ')[^2]);
				Run("click AlertItem(Clone)/2Buttons/Button02", "wait 2");
				Assert.Equal(50 - price, Convert.ToInt64(((List<object>)Part(Saved(uid), "player")["r"])[2]));
				Assert.Equal("Healthy", Label("Label Status", "Hangar Slot0"));
				Assert.Equal("Healthy", Label("Label Status", "Hangar Slot FTUE"));
				Run("click PVP/Button Loadout", "wait 2");
				Assert.NotNull(HostProgram.FindByPath("Loadout/Button Launch"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_POWER_CELLS", null);
			}
		}
	}
}
