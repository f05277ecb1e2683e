using System;
using System.Collections.Generic;
using net;
using Xunit;

namespace Game.Tests
{
	// The line-up after its repairs.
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
				long now = GameServer.Players.Now();
				OpenTheLineUp("{\"m\":{\"1\":{\"t\":\"mech01_01\",\"d\":700,\"rs\":" + (now - 10) + ",\"re\":" + (now + 3000) + ",\"l\":{\"1\":\"laser01\"}},"
					+ "\"2\":{\"t\":\"mech01_01\",\"d\":1000,\"l\":{\"1\":\"laser01\"}}},\"o\":[\"1\",\"2\"]}");
				int uid = CYTATEC.instance.getUserId();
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
