using System;
using System.Collections.Generic;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// A rig's upgrade short of credits, and the Bastion's upgrade chain.
	public partial class StartTests
	{
		// A Bastion at command rank 3, with too few credits for its level 2, in the mech bay's
		// research page with that upgrade's info open.
		void BastionUpgradeInfo()
		{
			RigInTheBay(0, new long[] { 500, 100, 100 });
			Stored(player =>
			{
				player["cr"] = 3L;
				StoredMech(player, "1")["t"] = "mech02_01";
			});
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Main/Button Research", "wait 1", "click Button 3-1", "wait 1" })
			{
				Run(line);
			}
		}

		// The upgrade's Purchase opens the purchase of the missing credits over the info; bought for
		// influence, the upgrade runs, and the server takes the same price.
		[Fact]
		public void AnUpgradeShortOfCreditsOpensThePurchase()
		{
			BastionUpgradeInfo();
			Run("click Button Purchase 2");
			Run("wait 1");
			Assert.Equal("Not enough Credits", Label("Label Header", "Purchase(Clone)"));
			Run("click Purchase(Clone)/Button");
			Run("wait 2");
			Assert.True(Home.MechData.isUpgrading(Home.MechData.getMech("1")));
			Assert.Equal(ClientResources(), StoredResources(Stored()));
			Assert.True(StoredMech(Stored(), "1").ContainsKey("ut"));
		}

		// The Bastion's chain holds its next level: finished at once, the rig is that level on both
		// sides, its level-up screen shows, and its reminder is taken off the device.
		[Fact]
		public void TheBastionsUpgradeFinishedNowIsItsNextLevelOnBothSides()
		{
			BastionUpgradeInfo();
			string log = CaptureOutput(() =>
			{
				foreach (string line in new[] { "click Button Purchase 2", "wait 1", "click Purchase(Clone)/Button", "wait 2", "click Button 3-1", "wait 1",
					"click AlertItem(Clone)/2Buttons/Button02", "wait 2" })
				{
					Run(line);
				}
			});
			Assert.Contains("LocalNotifications.cancel(12:1:0)", log);
			Assert.Equal("Bastion upgraded!", Label("Label Header", "RigUpgradeComplete(Clone)"));
			Assert.Equal("mech02_02", Home.MechData.getMech("1").Template.Id);
			Assert.Equal("mech02_02", StoredMech(Stored(), "1")["t"]);
			Assert.Equal(ClientResources(), StoredResources(Stored()));
		}
	}
}
