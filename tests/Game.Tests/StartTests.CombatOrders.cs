using System;
using System.Collections.Generic;
using System.IO;
using combat;
using metaMap;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// Orders to the rigs in a fight, as the host gives them.
	public partial class StartTests
	{
		// A new player buys a rig and attacks: the tutorial battle, the rig dropped and its deploy over.
		static GameObject DropTheRig(TextWriter commands)
		{
			foreach (string line in new[] { "click Hangar01(Clone)", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 1",
				"click Empty/Button Market", "wait 1", "click Market/Scroll View/Grid/Panel", "click AlertItem(Clone)/2Buttons/Button02",
				"wait 2", "click Nav Bar/Button Close", "wait 1" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<WorldInstance>().enabled, 400));
			HostProgram.Execute("click Button Attack", commands);
			Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 400));
			HostProgram.Execute("press DeployZone(Clone)", commands);
			Assert.True(RunUntil(() => Engine.ObjectManager.instance.PlayerMechs.Count == 1 && !Engine.ObjectManager.instance.PlayerMechs[0].GetComponent<PlayerAI>().Deploying
				&& GroupControl.instance.SelectedUnits.Count == 1, 400));
			EngineHost.RunFrames(10);
			return Engine.ObjectManager.instance.PlayerMechs[0];
		}

		// A rig's record in the player's file that the server stand-in keeps.
		static Dictionary<string, object> MechRecord(string file, string id)
		{
			return StoredMech((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file)))["data"])["player"], id);
		}

		// The rig dropped is the one selected: a tap on the ground elsewhere (on the enemy's turret) sends
		// it there (CombatDispatcher.OnMove with its id), and its state machine walks it over.
		[Fact]
		public void ATapOnTheGroundSendsTheSelectedRigThere()
		{
			Boot(HomeBaseShown);
			List<int> moved = new List<int>();
			StringWriter commands = new StringWriter();
			string log = CaptureOutput(() =>
			{
				GameObject mech = DropTheRig(commands);
				Vector3 turret = HostProgram.FindByPath("Turret02_01(Clone)").transform.position;
				float before = Vector3.Distance(mech.transform.position, turret);
				CombatDispatcher.onPositionEvent onMove = (int id, Vector3 pos) => moved.Add(id);
				CombatDispatcher.instance.OnMove += onMove;
				HostProgram.Execute("press Turret02_01(Clone)", commands);
				EngineHost.RunFrames(60);
				CombatDispatcher.instance.OnMove -= onMove;
				Assert.Equal(new List<int> { mech.GetInstanceID() }, moved);
				Assert.True(Vector3.Distance(mech.transform.position, turret) < before - 5f);
			});
			Assert.Equal("", commands.ToString());
			Assert.DoesNotContain("Exception", log);
		}

		// The ability button arms the rig's dash; a tap on a structure in its reach sends it off, and the
		// rig's upper body runs it to its end: the hit and the ability reported complete.
		[Fact]
		public void TheAbilityButtonSendsTheRigsDashAtTheStructureTapped()
		{
			Boot(HomeBaseShown);
			List<int> completed = new List<int>();
			StringWriter commands = new StringWriter();
			string log = CaptureOutput(() =>
			{
				GameObject mech = DropTheRig(commands);
				HostProgram.Execute("press Turret02_01(Clone)", commands);
				EngineHost.RunFrames(60);
				CombatDispatcher.onIdEvent onComplete = (int id, object data) => completed.Add(id);
				CombatDispatcher.instance.OnSpecialAbilityComplete += onComplete;
				HostProgram.Execute("click Ability/Sprite Icon", commands);
				EngineHost.RunFrames(2);
				HostProgram.Execute("press Dock01(Clone)", commands);
				RunUntil(() => completed.Count > 0, 200);
				CombatDispatcher.instance.OnSpecialAbilityComplete -= onComplete;
				Assert.Equal(new List<int> { mech.GetInstanceID() }, completed);
				Assert.NotNull(HostProgram.FindByPath("DashHitFX(Clone)"));
			});
			Assert.Equal("", commands.ToString());
			Assert.DoesNotContain("Exception", log);
		}

		// A player of command rank 3 visits a second player's base from its card (the leaderboards' row):
		// the scout shows the base, the attack's price beside the player's resources, and Return goes home.
		[Fact]
		public void AVisitFromThePlayerCardScoutsTheBaseAndReturnsHome()
		{
			Boot(HomeBaseShown);
			int uid = CYTATEC.instance.getUserId();
			string file = Path.Combine(m_players, uid + ".json");
			Dictionary<string, object> record = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			File.WriteAllText(Path.Combine(m_players, (uid + 1) + ".json"), File.ReadAllText(file).Replace("\"id\":" + uid, "\"id\":" + (uid + 1)));
			((Dictionary<string, object>)((Dictionary<string, object>)record["data"])["player"])["cr"] = 3;
			File.WriteAllText(file, MiniJSON.Json.Serialize(record));
			Boot(HomeBaseShown);

			string log = CaptureOutput(() =>
			{
				Run("click HUD/Button Leaderboards", "wait 2", "click Grid/002", "wait 1", "click Alliance Context Menu(Clone)/Table/Button");
				Assert.True(RunUntil(() => Sleep() && Label("Label", "Button Return") == "Return", 1000));
				Assert.Equal(uid + 1, combat.CombatState.TargetUserId);
				Assert.Equal("1,000", Label("Label PlayerCredits"));
				Run("click HUD/Button Return");
				Assert.True(RunUntil(() => HomeBaseShown(null), 600));
				// The home base's calls of its start answered before the next run.
				Run("wait 5");
			});
			Assert.DoesNotContain("Exception", log);
		}

		// A player past the tutorial battles, with three rigs (two in the line-up, one almost broken, and
		// a reserve), four hangar slots and a decoy power built, attacks a second player's base from the
		// map: the line-up shows both groups and launches through the loadout; once the weak rig falls
		// the HUD's reserve slot drops the reserve (whose power cell the server hears of once), and the
		// HUD's power drops the decoy.
		[Fact]
		public void AFightFromTheMapLaunchesTheLineUpAndUsesAReserveRigAndASupportPowerFromTheHud()
		{
			Boot(HomeBaseShown);
			int uid = CYTATEC.instance.getUserId();
			string file = Path.Combine(m_players, uid + ".json");
			Dictionary<string, object> record = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			// The enemy: a second player with the starting base.
			Dictionary<string, object> enemy = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
			enemy["id"] = uid + 1;
			enemy["name"] = "Second Commander";
			File.WriteAllText(Path.Combine(m_players, (uid + 1) + ".json"), MiniJSON.Json.Serialize(enemy));
			Dictionary<string, object> data = (Dictionary<string, object>)record["data"];
			Dictionary<string, object> player = (Dictionary<string, object>)data["player"];
			player[Player.PLAYER_INITIAL_TARGETS] = 0;
			player[Player.PLAYER_INVENTORY] = new Dictionary<string, object> { { "hangar01", 1 }, { "hangar02", 1 }, { "hangar03", 1 }, { "hangar04", 1 } };
			Dictionary<string, object> mechs = new Dictionary<string, object>();
			foreach (string id in new[] { "1", "2", "3" })
			{
				mechs[id] = new Dictionary<string, object> { { "t", "mech01_01" }, { "d", id == "1" ? 999 : 0 }, { "l", new Dictionary<string, object> { { "1", "laser01" } } } };
			}
			player[Player.PLAYER_MECH_DATA] = new Dictionary<string, object> { { "m", mechs }, { "o", new List<object> { "1", "2" } }, { "ro", new List<object> { "3" } } };
			player[Player.PLAYER_TUTORIAL] = new Dictionary<string, object> { { "d", new List<object> { 40, 41, 42, 43, 44 } }, { "p", new List<object>() } };
			player[Player.PLAYER_POWERS] = new List<object> { new Dictionary<string, object> { { "i", 1 }, { "t", "decoyRig01" }, { "s", 2 }, { "m", 0 } } };
			// The scanned sector holds the second player.
			data["meta"] = new Dictionary<string, object> { { "s", new Dictionary<string, object> { { "65539", SectorAI.STATE_ENEMY + "," + GameServer.Players.Now() + ",0," + (uid + 1) } } } };
			File.WriteAllText(file, MiniJSON.Json.Serialize(record));
			Boot(HomeBaseShown);

			StringWriter commands = new StringWriter();
			string log = CaptureOutput(() =>
			{
				HostProgram.Execute("click Button Attack", commands);
				Assert.True(RunUntil(() => HostProgram.FindByPath("Sectors/Sector X:11 Y:7") != null, 600));
				HostProgram.Execute("click Sectors/Sector X:11 Y:7", commands);
				EngineHost.RunFrames(3);
				HostProgram.Execute("click SectorContextMenu(Clone)/Table/Button 1", commands);
				// The scout of the enemy's base, then the line-up: rigs 1 and 2 in the battle group, 3 in reserve.
				Assert.True(RunUntil(() => Sleep() && Label("Label", "Button Attack") == "Attack", 1000));
				HostProgram.Execute("click HUD/Button Attack", commands);
				Assert.True(RunUntil(() => HostProgram.FindByPath("PVP/Button Loadout") != null, 400));
				EngineHost.RunFrames(5);
				foreach (string slot in new[] { "Slot 1", "Slot 2", "Slot 4" })
				{
					Assert.NotNull(HostProgram.FindByPath("CharacterSelect/Grid/" + slot + "/Selected"));
				}
				HostProgram.Execute("click PVP/Button Loadout", commands);
				EngineHost.RunFrames(5);
				HostProgram.Execute("click Loadout/Button Launch", commands);
				Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 400));
				HostProgram.Execute("press DeployZone(Clone)", commands);
				EngineHost.RunFrames(20);
				HostProgram.Execute("press DeployZone(Clone)", commands);
				Assert.True(RunUntil(() => Engine.ObjectManager.instance.PlayerMechs.Count == 2 && HostProgram.FindByPath("DropPod3x3(Clone)") != null, 400));
				Assert.Equal("Second Commander", Label("Label NameExpand"));
				EngineHost.RunFrames(120);
				// Both rigs dropped are selected; a tap on one selects it alone, a second tap soon after
				// selects them all again.
				Assert.Equal(2, GroupControl.instance.SelectedUnits.Count);
				HostProgram.Execute("press Mech01(Clone)", commands);
				EngineHost.RunFrames(20);
				Assert.Equal(new List<int> { HostProgram.FindByPath("Mech01(Clone)").GetInstanceID() }, GroupControl.instance.SelectedUnits);
				HostProgram.Execute("press Mech01(Clone)", commands);
				EngineHost.RunFrames(3);
				HostProgram.Execute("press Mech01(Clone)", commands);
				EngineHost.RunFrames(3);
				Assert.Equal(2, GroupControl.instance.SelectedUnits.Count);

				// The weak rig falls under the turret's fire; the reserve takes its place.
				HostProgram.Execute("press Turret02_01(Clone)", commands);
				Assert.True(RunUntil(() => combat.CombatState.instance.ReinforcementMapping.Count == 1, 2000));
				HostProgram.Execute("click Reinforcements/Unit 30", commands);
				EngineHost.RunFrames(2);
				HostProgram.Execute("press Extractor01(Clone)", commands);
				Assert.True(RunUntil(() => Sleep() && MechRecord(file, "3").ContainsKey("pc"), 1000));
				// Each rig dropped, the battle group's and the reserve, spent one cell, reported once.
				foreach (string id in new[] { "1", "2", "3" })
				{
					Assert.Single((List<object>)MechRecord(file, id)["pc"]);
				}

				HostProgram.Execute("click Powers/Grid/Power/Sprite Icon", commands);
				EngineHost.RunFrames(2);
				HostProgram.Execute("press Extractor01(Clone)", commands);
				EngineHost.RunFrames(2);
				Assert.NotNull(HostProgram.FindByPath("DecoyRig01(Clone)"));
			});
			Assert.Equal("", commands.ToString());
			Assert.DoesNotContain("Exception", log);
		}
	}
}
