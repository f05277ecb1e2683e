using System;
using System.Collections.Generic;
using world;
using Xunit;

namespace Game.Tests
{
	// The support centre's build queue: its elements follow the powers' states, a skip finishes the
	// building one for influence, a cancel gives the refund back; the server keeps each change.
	public partial class StartTests
	{
		// The support centre built and finished, its screen open with two decoys bought at the
		// card's price (500 credits each, its PowerCost); the price of one.
		long[] SupportQueueOfTwo()
		{
			RichPlayer(5000, 5000, 500);
			Play("click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)#2", "frames 5", "click ContentView Phone/Table/Item(Clone)/Image Button", "frames 5",
				"click Main Camera", "wait 2", "click Support01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:bypass", "wait 1",
				"click AlertItem(Clone)/2Buttons/Button02", "wait 2", "click Support01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:enterSupport", "wait 1");
			long[] held = ClientResources();
			Play("click SupportPowers(Clone)/Table/Card", "wait 1", "click SupportPowers(Clone)/Table/Card", "wait 1");
			long[] left = ClientResources();
			long[] paid = Array.ConvertAll(new[] { 0, 1, 2 }, i => (held[i] - left[i]) / 2);
			Assert.Equal(new long[] { 0, 500, 0 }, paid);
			Assert.Equal("500", Text("SupportPowers(Clone)/Table/Card/Buttons/1 Resource/Label"));
			return paid;
		}

		static bool Shows(string slot, string state)
		{
			return HostProgram.FindByPath("Queue/" + slot + "/" + state) != null;
		}

		static List<object> StoredPowers(Dictionary<string, object> player)
		{
			return (List<object>)player["pw"];
		}

		[Fact]
		public void TheSupportQueueShowsItsPowersAsTheyBuildAndASkipFinishesTheBuildingOne()
		{
			SupportQueueOfTwo();
			Assert.True(Shows("Slot 1", "Progress") && Shows("Slot 2", "Waiting") && Shows("Slot 3", "Locked"));
			Assert.Equal(utils.TimeUtils.format(118), Text("Slot 1/Progress/Label"));

			Play("click Slot 1/Progress", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1");
			Assert.True(Shows("Slot 1", "Ready") && Shows("Slot 2", "Progress"));
			Assert.Equal(2L, Convert.ToInt64(((Dictionary<string, object>)StoredPowers(Stored("player"))[0])["s"]));
			Assert.Equal(ClientResources(), StoredResources(Stored("player")));
			Play("click SupportPowers(Clone)/Button Close", "wait 1");
		}

		// The building one cancelled: half its Cost comes back, and the one behind it builds from now.
		[Fact]
		public void ACancelRefundsThePowerAndMovesTheQueueUp()
		{
			SupportQueueOfTwo();
			long credits = ClientResources()[1];
			Play("click Slot 1/Progress/Button Cancel", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1");
			Assert.Equal(credits + 250, ClientResources()[1]);
			Assert.True(Shows("Slot 1", "Progress") && Shows("Slot 2", "Empty"));
			Dictionary<string, object> power = (Dictionary<string, object>)Assert.Single(StoredPowers(Stored("player")));
			Assert.Equal(2L, Convert.ToInt64(power["i"]));
			Assert.InRange(Convert.ToInt64(power["m"]) - utils.TimeUtils.getServerTime(), 117, 120);
			Assert.Equal(ClientResources(), StoredResources(Stored("player")));
			Play("click SupportPowers(Clone)/Button Close", "wait 1");
		}
	}
}
