using System.Collections.Generic;
using System.IO;
using metaMap;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The line-up before a fight from the map.
	public partial class StartTests
	{
		// A player past the tutorial's fights with two hangar slots and the rigs given (the player's "md"),
		// an enemy's sector on its map, and the line-up of the attack on it open.
		void OpenTheLineUp(string mechs)
		{
			Boot(HomeBaseShown);
			int uid = CYTATEC.instance.getUserId();
			Dictionary<string, object> enemy = Saved(uid);
			enemy["id"] = uid + 1;
			File.WriteAllText(Path.Combine(m_players, (uid + 1) + ".json"), MiniJSON.Json.Serialize(enemy));
			Edit(uid, r =>
			{
				Dictionary<string, object> player = Part(r, "player");
				player[Player.PLAYER_INITIAL_TARGETS] = 0;
				player[Player.PLAYER_INVENTORY] = new Dictionary<string, object> { { "hangar01", 1 }, { "hangar02", 1 } };
				player[Player.PLAYER_MECH_DATA] = MiniJSON.Json.Deserialize(mechs);
				player[Player.PLAYER_TUTORIAL] = new Dictionary<string, object> { { "d", new List<object> { 2, 8, 17, 40, 41, 42, 43, 44 } }, { "p", new List<object>() } };
				((Dictionary<string, object>)r["data"])["meta"] = new Dictionary<string, object>
				{
					{ "s", new Dictionary<string, object> { { "65539", SectorAI.STATE_ENEMY + "," + GameServer.Players.Now() + ",0," + (uid + 1) } } },
				};
			});
			Boot(HomeBaseShown);
			Run("click Button Attack");
			Assert.True(RunUntil(() => HostProgram.FindByPath("Sectors/Sector X:11 Y:7") != null, 600));
			Run("click Sectors/Sector X:11 Y:7", "frames 3", "click SectorContextMenu(Clone)/Table/Button 1");
			Assert.True(RunUntil(() => Sleep() && Label("Label", "Button Attack") == "Attack", 1000));
			Run("click HUD/Button Attack");
			Assert.True(RunUntil(() => HostProgram.FindByPath("PVP/Button Loadout") != null, 400));
		}

		// Two rigs in the line-up, the first taken off its card: Continue opens the loadout on the rig
		// left on the second card, and Launch starts the fight with it.
		[Fact]
		public void TheLineUpWithAnEmptyFirstCardOpensTheLoadout()
		{
			OpenTheLineUp("{\"m\":{\"1\":{\"t\":\"mech01_01\",\"d\":0,\"l\":{\"1\":\"laser01\"}},"
				+ "\"2\":{\"t\":\"mech01_01\",\"d\":0,\"l\":{\"1\":\"laser01\"}}},\"o\":[\"1\",\"2\"]}");
			string log = CaptureOutput(() =>
			{
				Run("frames 5", "click Grid/Hangar Slot0", "frames 5", "click RigSlot0", "frames 5", "click PVP/Button Loadout", "frames 5");
				Assert.Equal("2", world.ui.mechbay.MechBayController.Instance.MechGrid.currentMechGridSlot().Mech.Id);
				Run("click Loadout/Button Launch");
				Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 400));
				Assert.Equal("2", Assert.Single(combat.CombatState.Mechs).Id);
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
