using System;
using System.Collections.Generic;
using System.IO;
using metaMap;
using net;
using utils;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The meta map's jobs from the start, for a player past the tutorial's battles.
	public partial class StartTests
	{
		// A player past the tutorial's battles, with the given state in its server file, on the meta map;
		// the player's file.
		string EnterMetaMap(Action<Dictionary<string, object>> edit)
		{
			// The first boot leaves the player's save on the server; it is then read, edited and
			// written back before a second boot loads it.
			Boot(HomeBaseShown);
			string file = Path.Combine(m_players, CYTATEC.instance.getUserId() + ".json");
			Dictionary<string, object> player = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			Dictionary<string, object> data = (Dictionary<string, object>)player["data"];
			((Dictionary<string, object>)data["player"])[Player.PLAYER_INITIAL_TARGETS] = 0;
			edit(data);
			File.WriteAllText(file, MiniJSON.Json.Serialize(player));
			// The second boot waits for the world scene with no title showing and the credits
			// label present, so the Attack button can be clicked.
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			HostProgram.Execute("click Button Attack", new StringWriter());
			// Up to 600 frames for the meta scene and for the sector that later taps use.
			Assert.True(RunUntil(() => Application.loadedLevelName == "MetaScene2" && HostProgram.FindByPath("Sectors/Sector X:9 Y:6") != null, 600));
			return file;
		}

		// Other players on the server, to be found as enemies.
		void AddPlayers(params int[] ids)
		{
			foreach (int id in ids)
			{
				// Minimal saves holding only an id, a name and a small player blob.
				File.WriteAllText(Path.Combine(m_players, id + ".json"), "{\"id\":" + id + ",\"name\":\"Commander " + id + "\",\"data\":{\"player\":{\"rt\":1000}}}");
			}
		}

		[Fact]
		public void TheMapIsDraggedAndPinchedAndItsNavigationFollowsTheCamera()
		{
			EnterMetaMap(data => { });
			Run("frames 2");
			Assert.Equal("W 180° 00' 00\"\nN 0° 00' 00\"", Label("LabelCoordinate"));
			// A finger dragged to the right turns the planet with it.
			Run("drag 640,360 840,400");
			// A 200-pixel drag to the right turns the view 8° of longitude, from W 180° to W 172°.
			Assert.StartsWith("W 172° 00' 00\"", Label("LabelCoordinate"));
			// Two fingers coming together move the camera out, to the zone's view, where a sector is
			// not picked; a tap on one brings the camera down over it and opens its menu.
			Run("drag 440,360 540,360 840,360 740,360");
			Assert.StartsWith("3399.7 km", Label("LabelZoom"));
			Assert.True(MetaCamera.Instance.CurrentZoom > MetaCamera.SECTOR_DETAIL_THRESHOLD);
			Run("click Sectors/Sector X:9 Y:6", "frames 3");
			// After the tap the zoom drops from about 3400 km to 512 km.
			Assert.StartsWith("512 km", Label("LabelZoom"));
			Assert.Equal("Credit Mine", Label("Label Name"));
		}

		[Fact]
		public void AnArenaEnemyWhoseTimeRanOutIsReplacedOnceTheMapHasItsStatus()
		{
			string file = EnterMetaMap(data =>
			{
				// The start lies 60 seconds beyond the arena timeout, so enemy 900 has already
				// timed out when the map first checks.
				long started = TimeUtils.getServerTime() - settings.MetaMap.ArenaTimeoutSeconds - 60;
				AddPlayers(900, 901);
				// The sector's state string joins the arena state, its start time, 0 and the enemy
				// id 900.
				data["meta"] = new Dictionary<string, object> { { "s", new Dictionary<string, object> { { "65542", SectorAI.STATE_ARENA + "," + started + ",0,900" } } } };
			});
			// Waits until the server's save shows enemy 901, the only other player added, in place
			// of 900.
			Assert.True(RunUntil(() => Sleep() && File.ReadAllText(file).Contains(",0,901\""), 1000));
			Run("wait 2", "click Sectors/Sector X:9 Y:7", "frames 3");
			Assert.Equal("Commander 901", Label("Label", "Subheader"));
		}

		[Fact]
		public void TheRigChallengeFindsItsOpponentOpensWithItAndStartsTheFight()
		{
			EnterMetaMap(data =>
			{
				// The opponent holds a base like the player's.
				File.WriteAllText(Path.Combine(m_players, "900.json"), "{\"id\":900,\"name\":\"Commander 900\",\"data\":{\"player\":{\"rt\":1000},\"world\":" + MiniJSON.Json.Serialize(data["world"]) + "}}");
				((Dictionary<string, object>)data["player"])["cr"] = 2;
			});
			// Waits until the client's state for sector 65544 ends in the opponent's id, 900.
			Assert.True(RunUntil(() => Sleep() && MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorState(65544).EndsWith(",0,900"), 1000));
			Run("wait 2", "click Sectors/Sector X:11 Y:5", "frames 3");
			Assert.Equal("Commander 900", Label("Label Header", "RigChallengePopup(Clone)"));
			Run("click RigChallengePopup(Clone)/Button");
			Assert.True(RunUntil(() => Application.loadedLevelName == "CombatScene", 600));
			// The combat state keeps both the target player and the sector the fight came from.
			Assert.Equal(900, combat.CombatState.TargetUserId);
			Assert.Equal(65544, combat.CombatState.MetaSectorId);
			// The scout prices the attack beside the player's resources; the line-up holds the challenge's
			// lent rig, which fights with its template's weapon and spends none of the player's cells.
			string log = CaptureOutput(() =>
			{
				// The Attack label appears once the scout is ready, with a cost of 50 shown next
				// to the player's 1,000 credits.
				Assert.True(RunUntil(() => Sleep() && Label("Label", "Button Attack") == "Attack", 1000));
				Assert.Equal("50", Label("Label Cost", "Button Attack"));
				Assert.Equal("1,000", Label("Label PlayerCredits"));
				Run("click HUD/Button Attack");
				Assert.True(RunUntil(() => HostProgram.FindByPath("PVP/Button Loadout") != null, 400));
				Run("frames 5", "click PVP/Button Loadout");
				Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 400));
				Run("press DeployZone(Clone)");
				// Deploying at the zone produces exactly one player mech, which is the challenge's
				// rig.
				Assert.True(RunUntil(() => Engine.ObjectManager.instance.PlayerMechs.Count == 1, 400));
				PlayerAI rig = Engine.ObjectManager.instance.PlayerMechs[0].GetComponent<PlayerAI>();
				Assert.Equal(Scripts.tutorial.ChallengePVPMechGrid.CHALLENGE_MECH_ID, rig.Mech.Id);
				Assert.Equal("laser01", rig.Weapon.Template.Id);
			});
			// The whole fight setup runs under captured output, and any logged exception fails the
			// test.
			Assert.DoesNotContain("Exception", log);
		}

		[Fact]
		public void TheSmugglersSearchComesBackWithGoodsWhoseStoreSellsOne()
		{
			string file = EnterMetaMap(data =>
			{
				// A player with a rig, whose smuggler has been out for longer than his search takes.
				Dictionary<string, object> blob = (Dictionary<string, object>)data["player"];
				// Zero points, mech id 1, and data for mech 1 that holds laser01.
				blob[Player.PLAYER_POINTS] = 0L;
				blob[Player.PLAYER_MECH_ID] = 1L;
				blob[Player.PLAYER_MECH_DATA] = MiniJSON.Json.Deserialize("{\"m\":{\"1\":{\"t\":\"mech01_01\",\"d\":0,\"l\":{\"1\":\"laser01\"}}}}");
				long sent = TimeUtils.getServerTime() - 200;
				data["meta"] = new Dictionary<string, object> { { "s", new Dictionary<string, object> { { "65541", SectorAI.STATE_BLACK_MARKET_SEARCH + "," + sent + ",120,-1" } } } };
			});
			// Waits for sector 131073 to reach the none-pending-target state; the save then lists
			// three goods for it under "bm".
			Assert.True(RunUntil(() => Sleep() && MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorState(131073).StartsWith(SectorAI.STATE_BLACK_MARKET_NONE_PENDING_TARGET + ","), 1000));
			Assert.Contains("\"bm\":{\"131073\":[\"laser01\",\"laser02\",\"missile01\"]}", File.ReadAllText(file));
			Run("wait 2", "click Sectors/Sector X:13 Y:6", "frames 3", "click SectorContextMenu(Clone)/Table/Button 1", "frames 5");
			Assert.Equal("[FFFFFF]Laser[-]", Label("Label Item", "Card"));
			Run("click BlackMarket_Store(Clone)/Scroll View/Table/Card", "wait 2", "click WeaponConfirmationPopup(Clone)/Button Buy");
			// Buying the laser records it under "pu", and the save's resources become 500, 600 and
			// 50.
			Assert.True(RunUntil(() => Sleep() && File.ReadAllText(file).Contains("\"pu\":{\"131073\":[\"laser01\"]}"), 1000));
			Assert.Contains("\"r\":[500,600,50]", File.ReadAllText(file));
			// The client's 600 credits match the middle value of the saved "r" list.
			Assert.Equal(600, Player.getPlayer(UserSerialization.ELocation.Home).getResource(Player.RESOURCE_CREDITS));
			Assert.Equal("Sold Out", Label("Label", "Button Soldout"));
		}

		[Fact]
		public void CollectingAnOperationGivesItsRewardOnTheClientAsOnTheServer()
		{
			// The operation sector starts in the collect state, so the menu's first button reads
			// Collect.
			string file = EnterMetaMap(data => data["meta"] = new Dictionary<string, object> { { "s", new Dictionary<string, object> { { "65540", SectorAI.STATE_OPERATION_COLLECT } } } });
			Run("click Sectors/Sector X:9 Y:6", "frames 3");
			Assert.Equal("Home Zone", Label("Label Sector"));
			Assert.Equal("Collect", Label("Label", "Button 1"));
			Run("click SectorContextMenu(Clone)/Table/Button 1");
			// The server first records 1200 in "r", and the HUD is then expected to show the same
			// without a reload.
			Assert.True(RunUntil(() => Sleep() && File.ReadAllText(file).Contains("\"r\":[500,1200,50]"), 1000));
			// The map's HUD shows the reward at once.
			Assert.True(RunUntil(() => Sleep() && Label("Label PlayerCredits") == "1,200", 1000));
			Assert.Equal(1200, Player.getPlayer(UserSerialization.ELocation.Home).getResource(Player.RESOURCE_CREDITS));
		}

		[Fact]
		public void TheBlackMarketIsRefusedForWantOfMoneyThenUnlockedWithTheResourcesTakenOnBothSides()
		{
			string file = EnterMetaMap(data =>
			{
				Dictionary<string, object> blob = (Dictionary<string, object>)data["player"];
				// Resources of 500, 300 and 50 leave too few credits for the unlock.
				blob[Player.PLAYER_RESOURCES] = new List<object> { 500L, 300L, 50L };
				blob[Player.PLAYER_POINTS] = 0L;
			});
			Run("click Sectors/Sector X:10 Y:7", "frames 3", "click SectorContextMenu(Clone)/Table/Button 1", "frames 3",
				"click BlackMarket_Popup(Clone)/Buttons/Button 2", "wait 1");
			// Too little money: the offer to buy what is missing, and nothing goes to the server.
			Assert.Equal("Not enough Credits", Label("Label Header", "Purchase(Clone)"));
			Run("click Purchase(Clone)/Button Close", "frames 3");
			// Credits are still 300 after closing the offer, so nothing was spent.
			Assert.Equal(300, Player.getPlayer(UserSerialization.ELocation.Home).getResource(Player.RESOURCE_CREDITS));

			// 300 credits are added on the client as a cheat, and the save is edited to the same
			// 600, so both sides agree before the retry.
			Player.getPlayer(UserSerialization.ELocation.Home).updateResources(Player.RESOURCE_CREDITS, 300, Player.EUpdateResourcesContext.Cheat);
			File.WriteAllText(file, File.ReadAllText(file).Replace("[500,300,50]", "[500,600,50]"));
			// This time the unlock asks for confirmation, given by the alert's second button.
			Run("click BlackMarket_Popup(Clone)/Buttons/Button 2", "wait 3", "click AlertItem(Clone)/2Buttons/Button02");
			Assert.True(RunUntil(() => Sleep() && MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorState(65541) == SectorAI.STATE_BLACK_MARKET, 1000));
			string saved = File.ReadAllText(file);
			// The unlock took 500 credits on both sides, from 600 down to 100, and left one
			// shield01 in the save.
			Assert.Contains("\"r\":[500,100,50]", saved);
			Assert.Contains("\"shield01\":1", saved);
			Assert.Equal(100, Player.getPlayer(UserSerialization.ELocation.Home).getResource(Player.RESOURCE_CREDITS));
		}
	}
}
