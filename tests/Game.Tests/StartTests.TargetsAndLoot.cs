using System.Collections.Generic;
using System.IO;
using Engine;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// A rig's target that its weapon can shoot; the replay's loot panel.
	public partial class StartTests
	{
		// A Bastion (missile01: MinRange 4) sent onto the turret of a base fought from the map stands on it,
		// too close to shoot it, and takes as its target a structure that its weapon reaches from there.
		[Fact]
		public void ARigWithAMinRangeWeaponTakesNoTargetInsideIt()
		{
			string log = CaptureOutput(() =>
			{
				DropInAFightFromTheMap(r => { }, r =>
				{
					Dictionary<string, object> player = Part(r, "player");
					player[Player.PLAYER_TUTORIAL] = new Dictionary<string, object> { { "d", new List<object> { 1 } } };
					player["md"] = MiniJSON.Json.Deserialize("{\"m\":{\"1\":{\"t\":\"mech02_01\",\"d\":0,\"l\":{\"1\":\"missile01\"}}},\"o\":[\"1\"]}");
				});
				Run("wait 2", "press Turret02_01(Clone)", "wait 20");

				PlayerAI ai = ObjectManager.instance.PlayerMechs[0].GetComponent<PlayerAI>();
				ObjectManager.Store store = ObjectManager.instance.getStore(ai.gameObject.GetInstanceID());
				Vector3 destination = Vector3.zero;
				Assert.Equal(UnitAI.ERange.ETooClose, ai.GetRange(store, ObjectManager.instance.getStore(HostProgram.FindByPath("Turret02_01(Clone)").GetInstanceID()), ref destination));
				Assert.Equal(UnitAI.ERange.EInRange, ai.GetRange(store, ObjectManager.instance.getStore(ai.Target), ref destination));
			});
			Assert.DoesNotContain("Exception", log);
		}

		// A replay opened from a link shows the loot that the fight had available (the record's target above
		// its protection, 1,500 of 4,000), and takes none from the player at home.
		[Fact]
		public void AReplayShowsTheLootAvailableAsTheFightDid()
		{
			Boot(HomeBaseShown);
			int uid = CYTATEC.instance.getUserId();
			Edit(uid, r =>
			{
				Part(r, "player")["r"] = new List<object> { 4000, 4000, 50 };
				Part(r, "player")[Player.PLAYER_POINTS] = 0;
			});
			Directory.CreateDirectory(Path.Combine(m_players, "replays"));
			File.WriteAllText(Path.Combine(m_players, "replays", "l00t.json"), MiniJSON.Json.Serialize(new Dictionary<string, object>
			{
				{ "v", 2 }, { "m", MiniJSON.Json.Deserialize("[{\"id\":\"1\",\"t\":\"mech01_01\"}]") }, { "p", Part(Saved(uid), "player") }, { "b", Saved(uid)["data"] },
				{ "e", MiniJSON.Json.Deserialize("[[0,\"start\",10,0,10],[5,\"quit\"]]") },
			}));
			PlayerPrefs.SetString("url", "https://game.example/replay/l00t");
			string log = CaptureOutput(() =>
			{
				Boot(_ => Application.loadedLevelName == "CombatScene");
				Assert.True(RunUntil(() => Sleep() && Label("Label_Credits") == "0/1,500", 1000));
				Assert.True(RunUntil(() => Sleep() && HomeBaseLoaded(null), 1000));
				combat.CombatState.Mode = combat.CombatState.EMode.Live;
			});
			Assert.Equal(new[] { 4000, 4000, 50 }, Player.getPlayer(UserSerialization.ELocation.Home).resources());
			Assert.DoesNotContain("Exception", log);
		}
	}
}
