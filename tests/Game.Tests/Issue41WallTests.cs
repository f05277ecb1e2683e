using System.Collections.Generic;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// Issue 41's walls in a fight: they are shot down, and the way opens where they stood.
	public partial class StartTests
	{
		// In a fight from the map, the defender's base is walled all round (x and z 11 to 28): the rig sent
		// at the turret (20, 26) walks round to the cell nearest it, shoots a wall down and goes through the gap
		// to the turret, never on a standing wall's cell; the walls left stand.
		[Fact]
		public void ARigShootsAWallDownAndGoesThroughTheGap()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				int defender = CYTATEC.instance.getUserId();
				PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
				Boot(HomeBaseShown);
				int attacker = CYTATEC.instance.getUserId();
				BuyFirstRig();
				List<string> xs = new List<string>(), zs = new List<string>();
				for (int x = 11; x < 29; x++)
				{
					for (int z = 11; z < 29; z++)
					{
						if (x == 11 || x == 28 || z == 11 || z == 28)
						{
							xs.Add(x.ToString());
							zs.Add(z.ToString());
						}
					}
				}
				Edit(defender, r =>
				{
					Part(r, "world")["w"] = new Dictionary<string, object> { { "v", 1 }, { "w", new Dictionary<string, object>
						{ { "wall01", new Dictionary<string, object> { { "x", string.Join(",", xs) }, { "y", string.Join(",", zs) } } } } } };
					Part(r, "player")["i"] = new Dictionary<string, object> { { "wall01", 0 } };
				});
				Edit(attacker, r =>
				{
					Part(r, "player")[Player.PLAYER_INITIAL_TARGETS] = 0;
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
				Run("press DeployZone(Clone)", "wait 3", "press Turret02_01(Clone)");
				Transform rig = Engine.ObjectManager.instance.PlayerMechs[0].transform;
				bool inside = false;
				for (int frame = 0; frame < 1500 && !inside; frame++)
				{
					EngineHost.RunFrames(1);
					int x = Mathf.RoundToInt(rig.position.x), z = Mathf.RoundToInt(rig.position.z);
					Assert.False(WorldGrid.instance.isObstruction(x, z), "the rig on the cell " + x + "," + z);
					inside = x > 11 && x < 28 && z > 11 && z < 28;
				}
				Assert.True(inside, rig.position.ToString());
				Assert.True(WorldGrid.instance.isObstruction(11, 20) && WorldGrid.instance.isObstruction(20, 11));
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
