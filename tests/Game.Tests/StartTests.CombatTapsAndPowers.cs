using System.Collections.Generic;
using System.IO;
using combat;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// A fight: a tap off the map, the support powers used, the attacker's row of its attack.
	public partial class StartTests
	{
		// A tap below the map's edge gives the selected rig no order (nor a record's Move); the next tap,
		// on the enemy's turret, sends it there.
		[Fact]
		public void ATapOffTheMapGivesNoOrderAndTheRigTakesTheNext()
		{
			Boot(HomeBaseShown);
			List<Vector3> moved = new List<Vector3>();
			StringWriter commands = new StringWriter();
			string log = CaptureOutput(() =>
			{
				GameObject mech = DropTheRig(commands);
				CombatDispatcher.onPositionEvent onMove = (int id, Vector3 pos) => moved.Add(pos);
				CombatDispatcher.instance.OnMove += onMove;
				Vector3 offMap = Camera.main.WorldToScreenPoint(new Vector3(20f, 0f, -4f));
				HostProgram.Execute("press " + offMap.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ","
					+ offMap.y.ToString(System.Globalization.CultureInfo.InvariantCulture), commands);
				EngineHost.RunFrames(30);
				Assert.Empty(moved);
				Assert.Equal(new List<int> { mech.GetInstanceID() }, GroupControl.instance.SelectedUnits);

				Vector3 turret = HostProgram.FindByPath("Turret02_01(Clone)").transform.position;
				float before = Vector3.Distance(mech.transform.position, turret);
				HostProgram.Execute("press Turret02_01(Clone)", commands);
				EngineHost.RunFrames(60);
				CombatDispatcher.instance.OnMove -= onMove;
				Assert.Single(moved);
				Assert.True(Vector3.Distance(mech.transform.position, turret) < before - 5f);
			});
			Assert.Equal("", commands.ToString());
			Assert.DoesNotContain("Exception", log);
		}

		// A player with a decoy built drops it in a fight from the map and wins: the decoy leaves its
		// powers on the client and in the server's "pw" (the other one stays); on its next start the
		// log shows its attack with the target's name and the victory.
		[Fact]
		public void ASupportPowerUsedInAFightLeavesThePlayersPowersAndTheAttackShowsInItsLog()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				int defender = CYTATEC.instance.getUserId();
				PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
				Boot(HomeBaseShown);
				int attacker = CYTATEC.instance.getUserId();
				BuyFirstRig();
				Edit(attacker, r =>
				{
					Part(r, "player")[Player.PLAYER_INITIAL_TARGETS] = 0;
					Part(r, "player")[Player.PLAYER_TUTORIAL] = new Dictionary<string, object> { { "d", new List<object> { 1 } } };
					// one decoy built, one still building
					Part(r, "player")[Player.PLAYER_POWERS] = new List<object>
					{
						new Dictionary<string, object> { { "i", 1 }, { "t", "decoyRig01" }, { "s", 2 }, { "m", 0 } },
						new Dictionary<string, object> { { "i", 2 }, { "t", "decoyRig01" }, { "s", 1 }, { "m", GameServer.Players.Now() + 3600 } },
					};
					((Dictionary<string, object>)r["data"])["meta"] = new Dictionary<string, object>
					{
						{ "s", new Dictionary<string, object> { { "65539", "e," + GameServer.Players.Now() + ",0," + defender } } },
					};
				});
				Boot(HomeBaseLoaded);
				Run("click Button Attack");
				Assert.True(RunUntil(() => Application.loadedLevelName == "MetaScene2" && HostProgram.FindByPath("Sectors/Sector X:11 Y:7") != null, 600));
				Run("click Sectors/Sector X:11 Y:7", "frames 3", "click SectorContextMenu(Clone)/Table/Button 1");
				Assert.True(RunUntil(() => Sleep() && Label("Label", "Button Attack") == "Attack", 1000));
				Run("click HUD/Button Attack", "wait 5", "click PVP/Button Loadout");
				Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 600));
				Run("press DeployZone(Clone)", "wait 5", "click Powers/Grid/Power/Sprite Icon", "frames 2", "press Extractor01(Clone)", "frames 2");
				Assert.NotNull(HostProgram.FindByPath("DecoyRig01(Clone)"));
				foreach (EnemyStructureAI structure in UnityEngine.Object.FindObjectsOfType(typeof(EnemyStructureAI)))
				{
					structure.gameObject.SendMessage(BodyModule.DAMAGE, new BodyModule.DamageInfo(100000f, 0, 0f));
				}
				Assert.True(RunUntil(() => Sleep() && CombatComplete.Complete, 3000));
				Assert.Equal(new List<string> { "decoyRig01" }, CombatState.instance.PowersUsed);
				Assert.Empty(Player.getPlayer(UserSerialization.ELocation.Home).PowersData.getReadyTemplates(true));
				Assert.Equal(2L, ((Dictionary<string, object>)Assert.Single((List<object>)Part(Saved(attacker), "player")[Player.PLAYER_POWERS]))["i"]);

				Boot(HomeBaseLoaded);
				Assert.Single(Player.getPlayer(UserSerialization.ELocation.Home).PowersData.getReadyTemplates(false));
				Run("click HUD/Popup List/2 Log", "wait 2");
				Assert.Equal("Attack", Label("Label Header", "000"));
				Assert.Equal(Saved(defender)["name"], Label("Label PlayerName", "RungLog"));
				Assert.Equal("Victory", Label("Label", "You Won"));
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
