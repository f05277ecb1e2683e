using System;
using System.Collections.Generic;
using System.IO;
using settings;
using units;
using UnityEngine;
using utils;
using world;
using Xunit;

namespace Game.Tests
{
	// The core's templates as the boot batch reads them from the server stand-in's config.json, and the
	// player that the game builds on them.
	public class CoreTests : ConfigTest
	{
		const UserSerialization.ELocation Home = UserSerialization.ELocation.Home;

		[Fact]
		public void InitTemplatesReadsTheConfigIntoTheTemplatesThatTheGameHandsOut()
		{
			string log = CaptureOutput(InitTemplatesFromTheServer);
			Assert.DoesNotContain("Crash:", log);
			Assert.DoesNotContain("Bomb:", log);
			Assert.Null(ConfigManager.config);

			// A structure upgrade takes what it leaves out from its base.
			HangarObjectTemplate hangar = Assert.IsType<HangarObjectTemplate>(ObjectTemplate.getTemplate("hangar02"));
			Assert.Equal(2, hangar.RigSlots);
			Assert.Equal("Support", hangar.Tab);
			Assert.Equal(new[] { 0, 900, 0 }, hangar.Cost());
			GameObject prefab = TemplateCache.getTemplate(hangar.Template);
			Assert.Equal("Hangar02", prefab.name);
			Assert.Same(prefab, TemplateCache.getTemplate("Structures/Hangar02"));

			MechTemplate mech = MechTemplate.getTemplate("mech01_02");
			Assert.Equal(1400, mech.BaseHealth);
			Assert.Equal(4f, mech.MaxSpeed);
			Assert.Equal(new[] { "laser01" }, mech.Loadout);

			UnitTemplate guard = EnemyTemplate.Templates["guard02"];
			Assert.Equal("Units/Guard01", guard.Template);
			Assert.Equal(25, guard.XP);

			Assert.Equal("laser01", UpgradeMatrix.getRoot("laser02"));
			Assert.Equal(2, UpgradeMatrix.getLevel("MainHull02"));
		}

		[Fact]
		public void ARepairBoostOfNoBaseShowsItsDescriptionWithItsCutAndDuration()
		{
			CaptureOutput(InitTemplatesFromTheServer);
			Assert.Equal("Repairs your rig 50% faster for " + TimeUtils.format(3600) + ".", BoostTemplate.BoostTemplates["repairBoost01"].Desc);
		}

		[Fact]
		public void UserSerializationSavesThePlayerAndLoadsItBackWithItsStructuresMechsAndResources()
		{
			CaptureOutput(InitTemplatesFromTheServer);
			WallManager.Init(Home);
			WorldDispatcher.Init();
			try
			{
				Player player = Player.load(null, Home);
				string mechId = player.addNewMech("mech01_02", null);
				player.spend(new[] { 100, 0, 0 }, Player.EUpdateResourcesContext.BuyItem);
				List<GameObject> built = new List<GameObject>();
				foreach (Settings.StartingObject start in Settings.StartingObjects[0])
				{
					built.Add(UnitFactory.CreateHomeStructure(start.Template, Engine.ObjectManager.instance.nextId(),
						new Vector3(start.Postion.x, 0, start.Postion.y), Quaternion.Euler(0, start.Rotation, 0)));
				}
				// Each structure's HomeStructureModule makes it the player's when it starts.
				EngineHost.RunFrames(1);

				UserSerialization.save();
				// The server keeps the blob as JSON and hands it back under "data".
				string stored = MiniJSON.Json.Serialize(UserSerialization.GetBlob(Home));
				EngineHost.Reset();
				UserSerialization.reset();

				UserSerialization.load(new Dictionary<string, object> { { "data", MiniJSON.Json.Deserialize(stored) } }, Home);
				metaMap.MetaData.load(UserSerialization.GetMetaBlob(Home), Home);
				Player loaded = Player.load(UserSerialization.GetPlayerBlob(Home), Home);
				WorldSerializer.load(UserSerialization.GetWorldBlob(Home), Home, false);

				Assert.NotSame(player, loaded);
				Assert.Equal(new[] { 400, 1000, 50 }, loaded.resources());
				Assert.Equal("mech01_02", loaded.MechData.getMech(mechId).Template.Id);
				List<string> structures = new List<string>();
				foreach (StoredDataModule data in UnityEngine.Object.FindObjectsOfType(typeof(StoredDataModule)))
				{
					structures.Add(data.Template + "@" + data.transform.position.x + "," + data.transform.position.z);
				}
				structures.Sort();
				Assert.Equal(new[] { "dock01@16,14", "extractor01@24,16", "hangar01@14,20", "MainHull@20,20", "turret02_01@20,26" }, structures);
			}
			finally
			{
				EngineHost.Reset();
				Engine.ObjectManager.instance.deinit();
				WorldDispatcher.Dispose();
				WallManager.Dispose();
			}
		}

		[Fact]
		public void ThePlayerCannotSpendMoreThanItHoldsAndAnUpgradeCostsTheNextTemplateOfItsChain()
		{
			CaptureOutput(InitTemplatesFromTheServer);
			Player player = Player.load(null, Home);
			Assert.Equal(new[] { 500, 1000, 50 }, player.resources());

			Assert.Equal(Player.EBuyResult.NoCash, player.canBuy(new[] { 0, 1001, 0 }));
			Assert.Equal(Player.EBuyResult.NoCash, player.spend(new[] { 100, 1001, 0 }, Player.EUpdateResourcesContext.BuyItem));
			Assert.Equal(new[] { 500, 1000, 50 }, player.resources());
			Assert.Equal(Player.EBuyResult.Success, player.spend(new[] { 100, 1000, 0 }, Player.EUpdateResourcesContext.BuyItem));
			Assert.Equal(new[] { 400, 0, 50 }, player.resources());

			// The command ship's upgrade is the next template of its chain, at that template's cost.
			ObjectTemplate next = ObjectTemplate.Templates[UpgradeMatrix.getNext("MainHull")];
			Assert.Equal("MainHull02", next.Id);
			// The base's command ship stands at level 1.
			meta.SessionStatus.CommandShipLevel = 1;
			bool now = true;
			Assert.True(UpgradableStructureContextMenu.canUpgrade("MainHull", ref now));
			Assert.False(now);
			player.refund(new[] { 0, 2000, 0 });
			Assert.True(UpgradableStructureContextMenu.canUpgrade("MainHull", ref now));
			Assert.True(now);
			Assert.False(UpgradableStructureContextMenu.canUpgrade("MainHull02", ref now));
			// The turret's upgrade asks a command rank the player lacks, the hangar's a command ship of level 2.
			Assert.Equal(Player.EBuyResult.NoCommandRank, player.canUpgrade(ObjectTemplate.Templates[UpgradeMatrix.getNext("turret02_01")]));
			Assert.Equal(Player.EBuyResult.NoCommandShipLevel, player.canUpgrade(ObjectTemplate.Templates[UpgradeMatrix.getNext("hangar01")]));
			meta.SessionStatus.CommandShipLevel = -1;

			// A mech's upgrade runs for the next template's UpgradeTime (600 s); finishing it now costs
			// that wait on the rig upgrade curve, 600^0.5 rounded up.
			Mech mech = player.MechData.getMech(player.addNewMech("mech01_01", null));
			Assert.Equal(0, CostUtils.getUpgradeCost(mech));
			player.MechData.setUpgradeTime(mech.Id, TimeUtils.getServerTime());
			Assert.Equal(25, CostUtils.getUpgradeCost(mech));
		}
	}
}
