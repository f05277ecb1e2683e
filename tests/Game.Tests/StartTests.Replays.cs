using System;
using System.Collections.Generic;
using System.IO;
using combat;
using net;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Replays watched and shared from the log, as the host runs them against the server stand-in.
	public partial class StartTests
	{
		static object Answer(ResponsePromise promise)
		{
			object answer = null;
			promise.onSuccess = data => answer = data;
			Assert.True(RunUntil(() => answer != null, 400));
			return answer;
		}

		// What the fight shows at a moment of its clock: a rig's ability cast on a structure, or the end,
		// with the defender's base destroyed or not.
		static void Watch(List<string> seen, List<float> times, bool on)
		{
			CombatDispatcher.onIdEvent cast = (int id, object ability) =>
			{
				seen.Add("cast on " + Engine.ObjectManager.instance.getEntry(((units.SpecialAbility)ability).Targets[0].objId).obj.name);
				times.Add(CombatState.Replay.Time);
			};
			CombatDispatcher.onEvent end = () =>
			{
				seen.Add("end won=" + Engine.ObjectManager.instance.enemyDefeated());
				times.Add(CombatState.Replay.Time);
			};
			if (on)
			{
				s_cast = cast;
				s_end = end;
				CombatDispatcher.instance.OnSpecialAbilityExecute += s_cast;
				CombatDispatcher.instance.OnCombatComplete += s_end;
			}
			else
			{
				CombatDispatcher.instance.OnSpecialAbilityExecute -= s_cast;
				CombatDispatcher.instance.OnCombatComplete -= s_end;
			}
		}

		static CombatDispatcher.onIdEvent s_cast;
		static CombatDispatcher.onEvent s_end;

		// A player's base fought with orders and the rig's dash (its member's defences tried, which changes
		// neither side): the fight's record, saved and loaded as the server keeps it, plays the drop, the
		// orders, the dash and the crits at their times, to the same end (the dash cast on the same
		// structure, the base destroyed, at about the same time of the fight's clock), then
		// goes back to the home base.
		[Fact]
		public void AFightWonByOrdersAndADashReplaysFromItsSavedRecordToTheSameEnd()
		{
			List<string> live = new List<string>(), replayed = new List<string>();
			List<float> liveTimes = new List<float>(), replayedTimes = new List<float>();
			string log;
			try
			{
				log = CaptureOutput(() =>
				{
					Boot(HomeBaseShown);
					int defender = CYTATEC.instance.getUserId();
					PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
					Boot(HomeBaseShown);
					int attacker = CYTATEC.instance.getUserId();
					BuyFirstRig();
					// past the tutorial's battles and its first drop
					Edit(attacker, r =>
					{
						Part(r, "player")[world.Player.PLAYER_INITIAL_TARGETS] = 0;
						Part(r, "player")[world.Player.PLAYER_TUTORIAL] = new Dictionary<string, object> { { "d", new List<object> { 1 } } };
					});
					Boot(HomeBaseLoaded);
					CombatInstance.AttackAllianceMember(CombatState.Location, defender);
					Assert.True(RunUntil(() => Application.loadedLevelName == "CombatScene" && HostProgram.FindByPath("HUD/Button Attack/Label") != null
						&& HostProgram.FindByPath("HUD/Button Attack/Label").GetComponent<UILabel>().text != "", 600));
					// The line-up's launch: the rig chosen, the fight starts; the rig dropped on the deploy zone.
					CombatState.Mode = CombatState.EMode.Live;
					CombatState.Mechs = world.Player.getPlayer(world.UserSerialization.ELocation.Home).getAvailableMechs(true, true);
					CombatState.ReinforcementState = new List<bool> { false };
					UnityEngine.Object.FindObjectOfType<CombatInstance>().setPhase(new combat.phase.Start());
					Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 600));
					Watch(live, liveTimes, true);
					CombatDispatcher.instance.OnPlayerStart(Camera.main.WorldToScreenPoint(HostProgram.FindByPath("DeployZone(Clone)").transform.position));
					Run("wait 5", "press Turret02_01(Clone)", "wait 40", "click Ability/Sprite Icon", "frames 2", "press CommandShip01(Clone)", "wait 30",
						"press Hangar01(Clone)", "wait 30", "press Extractor01(Clone)", "wait 30", "press Dock01(Clone)");
					Assert.True(RunUntil(() => live.Count == 2, 6000));
					Watch(live, liveTimes, false);
					object saved = MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(CombatState.Replay.save()));
					Assert.True(RunUntil(() => HomeBaseLoaded(null), 600));
	
					Watch(replayed, replayedTimes, true);
					CombatState.Replay = combat.replay.Replay.load((Dictionary<string, object>)saved);
					CombatState.Mode = CombatState.EMode.Replay;
					rendering.FullScreenFade.FadeOut(world.LoadSceneInstance.COMBAT_SCENE, 0.4f, true);
					Assert.True(RunUntil(() => replayed.Count == 2, 6000));
					Watch(replayed, replayedTimes, false);
					Assert.True(RunUntil(() => HomeBaseLoaded(null), 600));
				});
			}
			finally
			{
				// the next fights are live ones of their own kind
				CombatState.Mode = CombatState.EMode.Live;
				CombatState.Type = CombatState.EType.Default;
			}
			Assert.Equal(new List<string> { "cast on CommandShip01(Clone)", "end won=True" }, live);
			Assert.Equal(live, replayed);
			// The cast on the frame that reaches its time; the end within a few seconds of the fight's (the
			// turret's idle turns draw from the engine's Random, which a replay does not draw alike, so the
			// rig takes its hits a little sooner or later, and the battle checks the base's fall each half second).
			Assert.InRange(replayedTimes[0], liveTimes[0], liveTimes[0] + EngineHost.FrameStep + 0.001f);
			Assert.InRange(replayedTimes[1], liveTimes[1] - 5f, liveTimes[1] + 5f);
			Assert.DoesNotContain("Exception", log);
		}

		// A defender in an alliance shares its invasion's replay from the log: No shares nothing, Yes shares it
		// with the text written. The other member finds it in its log on its next start, whose Replay asks the
		// server for that replay (which it no longer keeps: the notice says so).
		[Fact]
		public void ADefenderSharesItsInvasionsReplayWithItsAllianceAndAMemberWatchesItFromItsLog()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				int member = CYTATEC.instance.getUserId();
				string password = PlayerPrefs.GetString(CYTATEC.PREF_PASSWORD);
				string alliance = world.alliance.Alliance.load(Answer(rpc.Alliance.create("IRN", "Iron", null))).Info.Id;

				PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
				Boot(HomeBaseShown);
				int defender = CYTATEC.instance.getUserId();
				Answer(rpc.Alliance.join(alliance, defender));
				Edit(defender, r => r["inbox"] = MiniJSON.Json.Deserialize("[{\"id\":1,\"type\":\"inv\",\"data\":{\"t\":95,\"lr\":[120,40],\"cr\":3}," +
					"\"metadata\":\"c0de\",\"from_user_id\":" + member + ",\"from_user_name\":\"Rook\",\"stamp\":" + GameServer.Players.Now() + "}]"));
				Boot(HomeBaseLoaded);
				// the player's alliance, read at the start, gives the row its Share
				Assert.True(RunUntil(() => world.alliance.Alliance.PlayerAlliance != null, 400));
				Run("click HUD/Popup List/2 Log", "wait 1", "click 000/RungLog/Button03", "wait 1", "click AlertItem(Clone)/2Buttons/Button01", "wait 1",
					"click 000/RungLog/Button03", "wait 1", "type AlertItem(Clone)/Chat Input Watch them fall", "click AlertItem(Clone)/2Buttons/Button02");
				Assert.True(RunUntil(() => Sleep() && Saved(member)?.ContainsKey("inbox") == true, 400));
				Dictionary<string, object> shared = (Dictionary<string, object>)Assert.Single((List<object>)Saved(member)["inbox"]);
				Assert.Equal(new object[] { "replay", "c0de", "Watch them fall", (long)defender },
					new[] { shared["type"], shared["metadata"], shared["message"], ((Dictionary<string, object>)shared["data"])["i"] });
				Assert.False(Saved(defender).ContainsKey("inbox") && ((List<object>)Saved(defender)["inbox"]).Exists(e => ((Dictionary<string, object>)e)["type"].ToString() == "replay"));

				PlayerPrefs.SetInt(CYTATEC.PREF_USER_ID, member);
				PlayerPrefs.SetString(CYTATEC.PREF_PASSWORD, password);
				Boot(HomeBaseLoaded);
				Run("click HUD/Popup List/2 Log", "wait 1");
				Assert.Equal("Replay", Label("Label Header", "000"));
				Assert.Equal("Watch them fall", Label("Label Desc", "000"));
				Run("click 000/RungLog/Button04");
				Assert.True(RunUntil(() => Sleep() && Label("Message") == "This replay is no longer available.", 400));
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
