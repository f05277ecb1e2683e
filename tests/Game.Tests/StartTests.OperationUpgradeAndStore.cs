using System.IO;
using metaMap;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The meta map's operation upgrade over a restart, and the in-app store's unpaid purchase.
	public partial class StartTests
	{
		// An upgrade started on the map is kept by the server: the next read of the player runs it on, and
		// once its time is past it ends at level 2, its price taken once.
		[Fact]
		public void AnOperationsUpgradeSurvivesANewReadOfThePlayer()
		{
			string file = EnterMetaMap(data => data["meta"] = MiniJSON.Json.Deserialize("{\"s\":{\"65538\":\"c\",\"65539\":\"c\",\"65543\":\"c\",\"65544\":\"c\"}}"));
			Run("click Sectors/Sector X:9 Y:6", "wait 2", "click SectorContextMenu(Clone)/Table/Button 1", "wait 1", "click InfoVertical(Clone)/Button Purchase 2");
			string started = null;
			Assert.True(RunUntil(() => Sleep() && File.ReadAllText(file).Contains("\"65540\":\"" + (started = MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorState(65540)) + "\"") && started.StartsWith("ou,"), 1000));
			// The game closed for longer than the upgrade takes.
			File.WriteAllText(file, File.ReadAllText(file).Replace(started, "ou," + (long.Parse(started.Split(',')[1]) - 700) + ",600,-1"));
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			Run("click Button Attack");
			Assert.True(RunUntil(() => Sleep() && MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorLevel(65540) == 2, 1000));
			Assert.Contains("\"l\":{\"65540\":2}", File.ReadAllText(file));
			Assert.Contains("\"r\":[500,500,50]", File.ReadAllText(file));
		}

		// The billing stand-in answers unpaid: the store tells the player so, and stays open.
		[Fact]
		public void TheInAppStoresUnpaidPurchaseShowsTheNotice()
		{
			Boot(HomeBaseShown);
			world.ui.IAPController.Create(new world.ui.IAPConfig());
			Run("frames 2", "click IAPStore(Clone)/Grid/00 influencePack01", "wait 1");
			Assert.Equal(Billing.BillingService.FAILURE_MESSAGE, Label("Message", "Alert(Clone)"));
			Assert.NotNull(HostProgram.FindByPath("IAPStore(Clone)/Grid/00 influencePack01"));
		}
	}
}
