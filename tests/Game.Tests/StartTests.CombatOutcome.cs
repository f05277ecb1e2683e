using System;
using System.Collections.Generic;
using System.IO;
using combat;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The end of a fight as the program runs it against the server stand-in: the tutorial's battle won,
	// a player's base beaten from a sector, and that player's next start.
	public partial class StartTests
	{
		static bool HomeBaseLoaded(string log)
		{
			WorldInstance world = UnityEngine.Object.FindObjectOfType<WorldInstance>();
			return Application.loadedLevelName == "WorldScene" && world != null && world.enabled && !string.IsNullOrEmpty(Label("Label PlayerCredits"));
		}

		Dictionary<string, object> Saved(int uid)
		{
			return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(m_players, uid + ".json")));
		}

		static Dictionary<string, object> Part(Dictionary<string, object> record, string part)
		{
			return (Dictionary<string, object>)((Dictionary<string, object>)record["data"])[part];
		}

		static void Run(params string[] lines)
		{
			foreach (string line in lines)
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
		}

		// The rig from the hangar, as a new player buys it.
		static void BuyFirstRig()
		{
			Run("click Hangar01(Clone)", "wait 1", "click Hangar(Clone)/Hangar/Button Buy", "wait 1", "click Empty/Button Market", "wait 1",
				"click Market/Scroll View/Grid/Panel", "click AlertItem(Clone)/2Buttons/Button02", "wait 2", "click Nav Bar/Button Close", "wait 1");
		}

		// The rig dropped on the deploy zone (the tutorial's press, or the tap on the screen that the
		// live deploy's layer turns into OnPlayerStart), then every structure of the target's base hit to its end.
		static void DropAndDestroyTheBase(bool tutorial)
		{
			Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 600));
			if (tutorial)
			{
				Run("press DeployZone(Clone)");
			}
			else
			{
				CombatDispatcher.instance.OnPlayerStart(Camera.main.WorldToScreenPoint(HostProgram.FindByPath("DeployZone(Clone)").transform.position));
			}
			Run("wait 2");
			foreach (EnemyStructureAI structure in UnityEngine.Object.FindObjectsOfType(typeof(EnemyStructureAI)))
			{
				structure.gameObject.SendMessage(BodyModule.DAMAGE, new BodyModule.DamageInfo(100000f, 0, 0f));
			}
			Assert.True(RunUntil(() => Sleep() && !string.IsNullOrEmpty(Label("TitleLabel")), 3000));
		}

		// A new player wins the tutorial's first battle: Victory with the XP of the base's structures and
		// the merits earned, kept by the server with the loot and the battle's bit cleared; back home,
		// the next attack is the second tutorial battle.
		[Fact]
		public void TheTutorialsFirstBattleWonShowsVictoryWithItsXpAndMeritsKeepsThemAndLeadsToTheSecondBattle()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				int uid = CYTATEC.instance.getUserId();
				BuyFirstRig();
				Assert.True(RunUntil(() => HomeBaseLoaded(null), 400));
				Run("click Button Attack");
				DropAndDestroyTheBase(true);
				Assert.Equal(1, CombatState.TargetUserId);
				Assert.Equal("Victory", Label("TitleLabel"));
				Assert.True(CombatComplete.Complete && CombatComplete.Win);
				Assert.Equal(70, CombatComplete.Xp);
				Assert.Equal(0, CombatComplete.Rating);
				Assert.Equal(5f, CombatComplete.Merit["Turrets destroyed"]);
				Assert.Equal(3f, CombatComplete.Merit["Base crushed"]);

				Dictionary<string, object> player = Part(Saved(uid), "player");
				int[] looted = CombatState.instance.CombatResources.LootedByAttacker;
				Assert.True(looted[0] > 0 && looted[1] > 0);
				Assert.Equal(new object[] { 500L + looted[0], 200L + looted[1], 58L }, ((List<object>)player["r"]).ToArray());
				Assert.Equal(70L, ((Dictionary<string, object>)player["tr"])["p"]);
				Assert.Equal(2L, player["it"]);

				Run("click TapToContinueLabel", "frames 5", "click TapToContinueLabel");
				Assert.True(RunUntil(() => HomeBaseLoaded(null), 600));
				Assert.Equal(2, Player.getPlayer(UserSerialization.ELocation.Home).InitialTargets);
				Run("click Button Attack");
				Assert.True(RunUntil(() => Application.loadedLevelName == "CombatScene", 600));
				Assert.Equal(2, CombatState.TargetUserId);
			});
			Assert.DoesNotContain("Exception", log);
		}

		// In the tutorial's first battle a structure a quarter down when the last turret falls keeps
		// that share of the new health (DefensesDestroyedHealth 200): 50 damage, not 150.
		[Fact]
		public void ATutorialStructureKeepsItsShareOfDamageWhenTheDefensesFall()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				BuyFirstRig();
				Assert.True(RunUntil(() => HomeBaseLoaded(null), 400));
				Run("click Button Attack");
				Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 600));
				Run("press DeployZone(Clone)", "wait 2");
				units.AwayTutorialBodyModule body = UnityEngine.Object.FindObjectOfType<units.AwayTutorialBodyModule>();
				body.gameObject.SendMessage(BodyModule.DAMAGE, new BodyModule.DamageInfo(body.BaseHealth / 4, 0, 0f));
				foreach (units.DefenseBodyModule defense in UnityEngine.Object.FindObjectsOfType(typeof(units.DefenseBodyModule)))
				{
					defense.gameObject.SendMessage(BodyModule.DAMAGE, new BodyModule.DamageInfo(100000f, 0, 0f));
				}
				Assert.True(RunUntil(() => body.BaseHealth == 200f, 600));
				Assert.Equal(50f, body.Damage, 2);
			});
			Assert.DoesNotContain("Exception", log);
		}

		void Edit(int uid, Action<Dictionary<string, object>> edit)
		{
			Dictionary<string, object> record = Saved(uid);
			edit(record);
			File.WriteAllText(Path.Combine(m_players, uid + ".json"), MiniJSON.Json.Serialize(record));
		}

		// A player past the tutorial attacks a second player's base from a sector of the map and wins:
		// it takes the loot above the second player's protection and is back on the map, where the
		// sector moves on to claiming. The second player's next start applies the invasion from its
		// inbox (its resources lowered to what its protection keeps, the transaction dealt with and
		// kept by the server), and the start after that takes nothing more.
		[Fact]
		public void APlayerBeatenFromASectorFindsTheInvasionInItsInboxAndLosesTheLootOnceOnItsNextStart()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				int defender = CYTATEC.instance.getUserId();
				string password = PlayerPrefs.GetString(CYTATEC.PREF_PASSWORD);
				// The second player has played: its resources are the server's ("p" kept), above what its protection keeps.
				Edit(defender, r =>
				{
					Part(r, "player")["r"] = new List<object> { 4000, 4000, 50 };
					Part(r, "player")[Player.PLAYER_POINTS] = 0;
				});

				PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
				Boot(HomeBaseShown);
				int attacker = CYTATEC.instance.getUserId();
				BuyFirstRig();
				Edit(attacker, r =>
				{
					// past the tutorial's battles and its first drop
					Part(r, "player")[Player.PLAYER_INITIAL_TARGETS] = 0;
					Part(r, "player")[Player.PLAYER_TUTORIAL] = new Dictionary<string, object> { { "d", new List<object> { 1 } } };
					((Dictionary<string, object>)r["data"])["meta"] = new Dictionary<string, object>
					{
						{ "s", new Dictionary<string, object> { { "65539", "e," + GameServer.Players.Now() + ",0," + defender } } },
					};
				});
				Boot(HomeBaseLoaded);
				Run("click Button Attack");
				Assert.True(RunUntil(() => Application.loadedLevelName == "MetaScene2" && HostProgram.FindByPath("Sectors/Sector X:11 Y:7") != null, 600));
				Run("click Sectors/Sector X:11 Y:7", "frames 3", "click SectorContextMenu(Clone)/Table/Button 1");
				// The scout phase is up once its attack button is named.
				Assert.True(RunUntil(() => Application.loadedLevelName == "CombatScene" && HostProgram.FindByPath("HUD/Button Attack/Label") != null
					&& HostProgram.FindByPath("HUD/Button Attack/Label").GetComponent<UILabel>().text != "", 600));
				Assert.Equal(defender, CombatState.TargetUserId);
				Assert.Equal(new[] { 1500, 1500 }, new[] { CombatState.instance.CombatResources.AttackerLootAvailable[0], CombatState.instance.CombatResources.AttackerLootAvailable[1] });
				// The line-up's launch: the rig chosen, the fight starts.
				CombatState.Mode = CombatState.EMode.Live;
				CombatState.Mechs = Player.getPlayer(UserSerialization.ELocation.Home).getAvailableMechs(true, true);
				CombatState.ReinforcementState = new List<bool> { false };
				UnityEngine.Object.FindObjectOfType<CombatInstance>().setPhase(new combat.phase.Start());
				DropAndDestroyTheBase(false);
				Assert.True(RunUntil(() => CombatComplete.Complete, 600));
				Assert.True(CombatComplete.Win && CombatComplete.Rating > 0);

				Dictionary<string, object> invasion = (Dictionary<string, object>)Assert.Single((List<object>)Saved(defender)["inbox"]);
				Assert.Equal("inv", invasion["type"]);
				Dictionary<string, object> data = (Dictionary<string, object>)invasion["data"];
				Assert.Equal(new object[] { 1500L, 1500L }, ((List<object>)data["lr"]).ToArray());
				Assert.Equal(true, data["rs"]);
				Assert.Equal((long)attacker, data["i"]);
				Assert.Equal("atk", ((Dictionary<string, object>)Assert.Single((List<object>)Saved(attacker)["inbox"]))["type"]);
				// The fight's record is kept under the code that the invasion names, with the drop.
				Dictionary<string, object> record = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(m_players, "replays", invasion["metadata"] + ".json")));
				Assert.Contains((List<object>)record["e"], e => ((List<object>)e)[1].ToString() == "start");

				Run("click TapToContinueLabel", "frames 5", "click TapToContinueLabel");
				Assert.True(RunUntil(() => Sleep() && Application.loadedLevelName == "MetaScene2"
					&& metaMap.MetaData.getMetaData(UserSerialization.ELocation.Home).getSectorState(65539).StartsWith(metaMap.SectorAI.STATE_CLAIMING + ","), 1000));

				PlayerPrefs.SetInt(CYTATEC.PREF_USER_ID, defender);
				PlayerPrefs.SetString(CYTATEC.PREF_PASSWORD, password);
				// A new run: the command ship's level is not known before the base is built.
				meta.SessionStatus.CommandShipLevel = -1;
				Boot(HomeBaseLoaded);
				Player player = Player.getPlayer(UserSerialization.ELocation.Home);
				Assert.Equal(new[] { 2500, 2500, 50 }, player.resources());
				Assert.True(player.Transactions.isDone(Convert.ToInt32(invasion["id"])));
				Assert.True(RunUntil(() => Sleep() && ((List<object>)Part(Saved(defender), "player")["r"])[0].ToString() == "2500", 600));

				Boot(HomeBaseLoaded);
				Assert.Equal(new[] { 2500, 2500, 50 }, Player.getPlayer(UserSerialization.ELocation.Home).resources());

				// The invasion's replay: the attacker's rig dropped again on the second player's base.
				combat.replay.Replay.play(invasion["metadata"].ToString(), defender, "def");
				Assert.True(RunUntil(() => Sleep() && CombatState.Mode == CombatState.EMode.Replay && Application.loadedLevelName == "CombatScene"
					&& CombatState.PhaseState == CombatState.EPhaseState.Active && Engine.ObjectManager.instance.PlayerMechs.Count == 1, 1000));
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
