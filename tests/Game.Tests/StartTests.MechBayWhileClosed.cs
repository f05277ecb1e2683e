using System;
using System.Collections.Generic;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The mech bay's work that runs on while the game is closed: a rig's upgrade and a repair drone.
	public partial class StartTests
	{
		// An upgrade whose time ran out while the game was closed ends at the next start, before the
		// start looks for the level-up screen: the screen shows then, and the server has the new rig.
		[Fact]
		public void AnUpgradePastItsTimeEndsAtLoad()
		{
			RigInTheBay(1000, new long[] { 500, 2000, 100 });
			foreach (string line in new[] { "click Main/Button Research", "wait 1", "click Button 3-1", "wait 1", "click Button Purchase 2", "wait 2" })
			{
				Run(line);
			}
			Stored(player =>
			{
				Dictionary<string, object> mech = StoredMech(player, "1");
				mech["ut"] = Convert.ToInt64(mech["ut"]) - 700;
				player["t"] = new Dictionary<string, object> { { "d", new List<object> { 2L, 8L, 17L } }, { "p", new List<object>() } };
			});
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			Assert.Equal("mech01_02", Home.MechData.getMech("1").Template.Id);
			Run("wait 2");
			Assert.Equal("Striker upgraded!", Label("Label Header", "RigUpgradeComplete(Clone)"));
			Assert.Equal("mech01_02", StoredMech(Stored(), "1")["t"]);
		}

		// With power cells off, a repair drone bought for a damaged rig is kept by the server under the
		// client's key and counted in the repair's end; after a restart the rig still has it, and the
		// repair's skip costs the same influence on both sides.
		[Fact]
		public void ADroneRepairSurvivesARestartAndItsSkipCostsTheSameOnBothSides()
		{
			Environment.SetEnvironmentVariable("GAME_POWER_CELLS", "0");
			try
			{
				RigInTheBay(1000, new long[] { 500, 1000, 100 }, 500);
				Stored(player => player["t"] = new Dictionary<string, object> { { "d", new List<object> { 2L, 8L, 17L } }, { "p", new List<object>() } });
				Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
				foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar Slot0/Button Repair", "wait 1", "click Slot Drone 1/Button Purchase", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1" })
				{
					Run(line);
				}
				Dictionary<string, object> stored = Stored();
				Assert.True(((Dictionary<string, object>)stored["b"]).ContainsKey("repairBoost01:1"));
				Assert.Equal(Home.MechData.getMech("1").repairTime(), Convert.ToInt64(StoredMech(stored, "1")["re"]) - Convert.ToInt64(StoredMech(stored, "1")["rs"]));

				Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
				Assert.Equal(0.5f, Home.MechData.getRepairBoost("1"));
				Assert.True(Home.isBeingRepaired("1"));
				foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar Slot0/Button Repair", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 2" })
				{
					Run(line);
				}
				Assert.False(Home.isBeingRepaired("1"));
				Assert.Equal(ClientResources(), StoredResources(Stored()));
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_POWER_CELLS", null);
			}
		}
	}
}
