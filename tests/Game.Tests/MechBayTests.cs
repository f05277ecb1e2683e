using System;
using System.Collections.Generic;
using System.IO;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The mech bay's jobs from the home base, as the host runs them: upgrades and their skips, slot
	// research and certificates, a second slot and rig, the parts store, repairs.
	public partial class StartTests
	{
		static bool Run(string line)
		{
			return HostProgram.Execute(line, TextWriter.Null);
		}

		static Player Home
		{
			get { return Player.getPlayer(UserSerialization.ELocation.Home); }
		}

		Dictionary<string, object> m_stored;

		// The player's blob as the server stand-in keeps it; change is saved back before the next start.
		Dictionary<string, object> Stored(Action<Dictionary<string, object>> change = null)
		{
			string file = Path.Combine(m_players, CYTATEC.instance.getUserId() + ".json");
			m_stored = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			Dictionary<string, object> player = (Dictionary<string, object>)((Dictionary<string, object>)m_stored["data"])["player"];
			if (change != null)
			{
				change(player);
				File.WriteAllText(file, MiniJSON.Json.Serialize(m_stored));
			}
			return player;
		}

		static Dictionary<string, object> StoredMech(Dictionary<string, object> player, string id)
		{
			return (Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)player["md"])["m"])[id];
		}

		static long[] StoredResources(Dictionary<string, object> player)
		{
			return ((List<object>)player["r"]).ConvertAll(r => Convert.ToInt64(r)).ToArray();
		}

		static long[] ClientResources()
		{
			return Array.ConvertAll(Home.resources(), r => (long)r);
		}

		// A new player with its first rig, started again with the given tier points, resources and
		// damage, in the mech bay.
		void RigInTheBay(long points, long[] resources, double damage = 0)
		{
			Boot(HomeBaseShown);
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 1",
				"click Empty/Button Market", "wait 1", "click Market/Scroll View/Grid/Panel", "click AlertItem(Clone)/2Buttons/Button02", "wait 2" })
			{
				Run(line);
			}
			Stored(player =>
			{
				player["tr"] = new Dictionary<string, object> { { "p", points } };
				player["r"] = new List<object>(Array.ConvertAll(resources, r => (object)r));
				StoredMech(player, "1")["d"] = damage;
			});
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			Run("click Hangar01(Clone)");
			Run("wait 1");
		}

		// An upgrade started in the research page ends on its timer in the home bay: the rig is the next
		// template on both sides, and the level-up screen is pending on the server.
		[Fact]
		public void ARigUpgradeEndsOnItsTimerInTheHomeBay()
		{
			RigInTheBay(1000, new long[] { 500, 2000, 100 });
			foreach (string line in new[] { "click Main/Button Research", "wait 1", "click Button 3-1", "wait 1", "click Button Purchase 2", "wait 2" })
			{
				Run(line);
			}
			Assert.Equal(800, Home.Tier.Points);
			Assert.True(Home.MechData.isUpgrading(Home.MechData.getMech("1")));
			Run("wait 610");
			Assert.Equal("mech01_02", Home.MechData.getMech("1").Template.Id);
			Assert.False(Home.MechData.isUpgrading(Home.MechData.getMech("1")));
			Dictionary<string, object> mech = StoredMech(Stored(), "1");
			Assert.Equal("mech01_02", mech["t"]);
			Assert.False(mech.ContainsKey("ut"));
		}

		// Without the battle points an upgrade is refused with its popup. Finishing a running upgrade
		// at once takes the time left's influence on the client and tells the server the skip, which
		// takes the same: both keep the same resources.
		[Fact]
		public void AnUpgradeWithoutPointsIsRefusedAndASkippedOneCostsTheSameInfluenceOnBothSides()
		{
			RigInTheBay(0, new long[] { 500, 2000, 100 });
			foreach (string line in new[] { "click Main/Button Research", "wait 1", "click Button 3-1", "wait 1", "click Button Purchase 2", "wait 1" })
			{
				Run(line);
			}
			Assert.Equal(utils.Localizer.lookup("notices", "notEnoughBattlePoints"), Label("Message"));
			Assert.False(Home.MechData.isUpgrading(Home.MechData.getMech("1")));

			Stored(player => player["tr"] = new Dictionary<string, object> { { "p", 1000L } });
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Main/Button Research", "wait 1", "click Button 3-1", "wait 1",
				"click Button Purchase 2", "wait 5", "click Button 3-1", "wait 1" })
			{
				Run(line);
			}
			int price = utils.CostUtils.getUpgradeCost(Home.MechData.getMech("1"));
			Assert.True(price > 0);
			Run("click AlertItem(Clone)/2Buttons/Button02");
			Run("wait 2");
			Assert.Equal("mech01_02", Home.MechData.getMech("1").Template.Id);
			Assert.Equal(100 - price, Home.getResource(Player.RESOURCE_INFLUENCE));
			Assert.Equal(ClientResources(), StoredResources(Stored()));
			Assert.Equal("mech01_02", StoredMech(Stored(), "1")["t"]);
		}

		// A level 2 rig's weapon slot research started from the research page.
		void WeaponSlotResearchStarted()
		{
			RigInTheBay(1000, new long[] { 500, 2000, 100 });
			Stored(player => StoredMech(player, "1")["t"] = "mech01_02");
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Main/Button Research", "wait 1", "click Button 2-2", "wait 1",
				"click InfoVertical(Clone)/Button Research", "wait 1" })
			{
				Run(line);
			}
		}

		// A level 2 rig starts its weapon slot's research and finishes it at once, for the time
		// left's influence on both sides, then buys the certificate that its store's certified laser
		// needs; the server keeps all of it.
		[Fact]
		public void ASlotIsResearchedAndACertificateBoughtForTheStoresCertifiedPart()
		{
			WeaponSlotResearchStarted();
			Assert.Equal(1, Home.MechData.getComponentSlotLevel("1", Player.getComponentTypeIndex("Weapon")));
			foreach (string line in new[] { "click Button 2-2", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1",
				"click Button 4-2", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 1" })
			{
				Run(line);
			}
			Assert.Equal(100 - settings.Settings.mechUpgradeBribeCosts(598), Home.getResource(Player.RESOURCE_INFLUENCE));
			Assert.Equal(2, Home.MechData.getComponentSlotLevel("1", Player.getComponentTypeIndex("Weapon")));
			Assert.True(Home.MechData.hasCertificate("1", "Weapon"));
			Assert.Equal(700, Home.Tier.Points);
			Dictionary<string, object> player = Stored();
			Assert.Equal("2", ((Dictionary<string, object>)StoredMech(player, "1")["s"])["1"].ToString());
			Assert.Equal(new List<object> { "Weapon" }, StoredMech(player, "1")["c"]);
			Assert.Equal("700", ((Dictionary<string, object>)player["tr"])["p"].ToString());
			Assert.Equal(ClientResources(), StoredResources(player));
		}

		// A slot's research runs on the server as on the client, and when its time has passed by the
		// next start the home bay completes it: the slot's level rises on both sides for nothing more.
		// A research waited out in the home bay ends on the client's clock, which the server is told:
		// nothing is left to pay on either side.
		[Fact]
		public void ASlotResearchWaitedOutEndsForFreeOnBothSides()
		{
			WeaponSlotResearchStarted();
			Run("wait 610");
			Assert.Equal(2, Home.MechData.getComponentSlotLevel("1", Player.getComponentTypeIndex("Weapon")));
			// The research screen's button shows the level owned, not the research's last second.
			Assert.NotNull(HostProgram.FindByPath("Button 2-2/Owned"));
			Assert.Null(HostProgram.FindByPath("Button 2-2/Upgrading"));
			Dictionary<string, object> stored = Stored();
			Assert.Empty((Dictionary<string, object>)stored["rs"]);
			Assert.Equal(ClientResources(), StoredResources(stored));
		}

		[Fact]
		public void ASlotResearchEndsOnItsTimerAfterARestart()
		{
			WeaponSlotResearchStarted();
			Stored(player =>
			{
				Dictionary<string, object> research = (Dictionary<string, object>)player["rs"];
				Assert.False(StoredMech(player, "1").ContainsKey("s"));
				research["1:Weapon:0"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 600;
			});
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			Run("click Hangar01(Clone)");
			Run("wait 2");
			Assert.Equal(2, Home.MechData.getComponentSlotLevel("1", Player.getComponentTypeIndex("Weapon")));
			Dictionary<string, object> stored = Stored();
			Assert.Equal("2", ((Dictionary<string, object>)StoredMech(stored, "1")["s"])["1"].ToString());
			Assert.Empty((Dictionary<string, object>)stored["rs"]);
			Assert.Equal(new long[] { 500, 1500, 100 }, StoredResources(stored));
			Assert.Equal(ClientResources(), StoredResources(stored));
		}

		// The store lists the parts for the rig's slot levels; one is bought and equipped, another
		// bought, then equipped from the owned tab; the server keeps both in the inventory and on the
		// rig. A second hangar slot refused for want of credits is bought with them, and a second rig.
		[Fact]
		public void PartsFromTheStoreAreEquippedAndASecondSlotAndRigAreBought()
		{
			RigInTheBay(1000, new long[] { 500, 1000, 100 });
			foreach (string line in new[] { "click Main/Button Loadout", "wait 1", "click Loadout/Tab 2", "wait 1", "click Item1/ComponentItems(Clone)/Item 1", "wait 1",
				"click ComponentOptions(Clone)/Button 1", "wait 1", "click WeaponConfirmationPopup(Clone)/Button BuyEquip", "wait 2",
				"click Item7/ComponentItems(Clone)/Item 1", "wait 1", "click ComponentOptions(Clone)/Button 1", "wait 1",
				"click WeaponConfirmationPopup(Clone)/Button Buy", "wait 2", "click Loadout/Tab 1", "wait 1",
				"click Item1/ComponentItems(Clone)/Item 1", "wait 1", "click ComponentOptions(Clone)/Button 1", "wait 1" })
			{
				Run(line);
			}
			Dictionary<string, object> player = Stored();
			Assert.Equal("missile01", ((Dictionary<string, object>)StoredMech(player, "1")["l"])["1"]);
			Assert.Equal("armor01", ((Dictionary<string, object>)StoredMech(player, "1")["l"])["2"]);
			Assert.Equal("1", ((Dictionary<string, object>)player["i"])["armor01"].ToString());
			Assert.Equal(new long[] { 500, 100, 100 }, StoredResources(player));

			foreach (string line in new[] { "click Loadout/Button Back", "wait 1", "click Hangar Slot1", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 1" })
			{
				Run(line);
			}
			Assert.Equal("Not enough Credits", Label("Label Header", "Purchase(Clone)"));
			Assert.Equal(1, Home.ownedHangarSlots());
			Stored(stored => stored["r"] = new List<object> { 500L, 1400L, 100L });
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar Slot1", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 2",
				"click Empty/Button Market", "wait 1", "click Market/Scroll View/Grid/Panel", "click AlertItem(Clone)/2Buttons/Button02", "wait 2" })
			{
				Run(line);
			}
			Assert.Equal(2, Home.ownedHangarSlots());
			Assert.Equal(2, Home.MechData.totalMechs());
			player = Stored();
			Assert.Equal("1", ((Dictionary<string, object>)player["i"])["hangar02"].ToString());
			Assert.Equal("mech01_01", StoredMech(player, "2")["t"]);
			Assert.Equal(new long[] { 500, 0, 100 }, StoredResources(player));
		}

		// With power cells off, a damaged rig's repair button opens the repair screen; the plasma repair
		// takes influence on both sides and heals the rig on its timer; the repair drone, bought, repairs
		// it for free.
		[Fact]
		public void WithoutPowerCellsADamagedRigIsRepairedWithPlasmaThenByADrone()
		{
			Environment.SetEnvironmentVariable("GAME_POWER_CELLS", "0");
			try
			{
				RigInTheBay(1000, new long[] { 500, 1000, 100 }, 500);
				Assert.IsType<world.ui.mechbay.DamagedSlot>(world.ui.mechbay.MechBayController.Instance.MechGrid.currentSlot());
				Run("click Hangar Slot0/Button Repair");
				Run("wait 1");
				int[] price = utils.CostUtils.repairCosts(new List<Mech> { Home.MechData.getMech("1") });
				Run("click Slot Plasma/Button Purchase");
				Run("wait 1");
				Assert.True(Home.isBeingRepaired("1"));
				Assert.Equal(100 - price[Player.RESOURCE_INFLUENCE], Home.getResource(Player.RESOURCE_INFLUENCE));
				Assert.Equal(ClientResources(), StoredResources(Stored()));
				Run("wait 10");
				Assert.Equal(1f, Home.MechHealthPercentage(Home.MechData.getMech("1")));
				Assert.Equal("0", StoredMech(Stored(), "1")["d"].ToString());

				// Past the tutorial's short repairs, for the drone's bonus to count.
				Stored(player =>
				{
					StoredMech(player, "1")["d"] = 500.0;
					player["t"] = new Dictionary<string, object> { { "d", new List<object> { 2L } } };
				});
				Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
				foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar Slot0/Button Repair", "wait 1", "click Slot Drone 1/Button Purchase", "wait 1", "click AlertItem(Clone)/2Buttons/Button02", "wait 2" })
				{
					Run(line);
				}
				Assert.True(Home.isBeingRepaired("1"));
				Assert.Equal(ClientResources(), StoredResources(Stored()));
				Assert.Equal(true, StoredMech(Stored(), "1")["ra"]);

				// The drone's repair skipped costs the influence of its shorter time on both sides.
				int skip = utils.CostUtils.getRepairCost(Home.MechData.getMech("1"), utils.Bits.createBits((int)settings.ApplicationSettings.EBribeGroupMemberships.Partial));
				Assert.Equal(settings.Settings.mechRepairBribeCosts((int)Math.Ceiling(Home.MechData.getMech("1").Template.RepairTime * 0.5f * 0.5f)), skip);
				long influence = Home.getResource(Player.RESOURCE_INFLUENCE);
				Run("click Hangar Slot0/Button Repair");
				Run("wait 1");
				Run("click AlertItem(Clone)/2Buttons/Button02");
				Run("wait 2");
				Assert.Equal(influence - skip, Home.getResource(Player.RESOURCE_INFLUENCE));
				Assert.Equal(ClientResources(), StoredResources(Stored()));
				Assert.False(StoredMech(Stored(), "1").ContainsKey("re"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_POWER_CELLS", null);
			}
		}
	}
}
