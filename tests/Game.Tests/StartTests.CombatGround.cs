using System;
using System.Collections.Generic;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The fight's ground: the target's structures and walls stand on the fight's grid, its loot on show from the scout.
	public partial class StartTests
	{
		// In a fight from the map, a wall line of the defender's (x 14 to 29 at z 12) stands across the
		// dropped rig's way to the command ship (20, 20; its cells 18 to 21): the rig sent onto the ship
		// goes around the wall and stops on a free cell beside the ship, never on a wall's or a structure's cell.
		[Fact]
		public void ARigSentOntoTheCommandShipGoesAroundAWallToAFreeCellBesideIt()
		{
			string log = CaptureOutput(() =>
			{
				DropInAFightFromTheMap(WallLine(14, 30, 12, 13), r => { });
				Run("wait 3", "press CommandShip01(Clone)");
				Transform rig = Engine.ObjectManager.instance.PlayerMechs[0].transform;
				Vector3 ship = HostProgram.FindByPath("CommandShip01(Clone)").transform.position;
				Assert.True(WorldGrid.instance.isObstruction(20, 12) && WorldGrid.instance.isObstruction(21, 21));
				bool around = false;
				for (int frame = 0; frame < 600; frame++)
				{
					EngineHost.RunFrames(1);
					int x = Mathf.RoundToInt(rig.position.x), z = Mathf.RoundToInt(rig.position.z);
					Assert.False(WorldGrid.instance.isObstruction(x, z), "the rig on the cell " + x + "," + z);
					around |= x < 14 && z == 12;
				}
				Assert.True(around);
				Assert.InRange(Vector3.Distance(rig.position, ship), 1.5f, 3.5f);
			});
			Assert.DoesNotContain("Exception", log);
		}
		// In a fight from the map, a rig dropped some seconds in and given no order shoots what is in range
		// and stays where it landed when a structure falls (the grid changes); it does not walk to the map's corner.
		[Fact]
		public void ARigGivenNoOrderStaysWhereItLandedAfterAStructureFalls()
		{
			string log = CaptureOutput(() =>
			{
				DropInAFightFromTheMap(r => { }, r => { }, false);
				Run("click HUD/Button Attack", "wait 5", "click PVP/Button Loadout");
				Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 600));
				Run("wait 5", "press DeployZone(Clone)", "wait 3");
				Transform rig = Engine.ObjectManager.instance.PlayerMechs[0].transform;
				Vector3 landed = rig.position;
				int structures = Engine.ObjectManager.instance.EnemyUnits.Count;
				Assert.True(RunUntil(() => Engine.ObjectManager.instance.EnemyUnits.Count < structures, 1200));
				Run("wait 5");
				Assert.InRange(Vector3.Distance(rig.position, landed), 0f, 0.5f);
			});
			Assert.DoesNotContain("Exception", log);
		}
		// Two new players; the second, with its first rig and past the tutorial's battles, fights the first
		// (edited by defender, the second by attacker) from the map, up to its drop (or, drop false, its scout).
		void DropInAFightFromTheMap(Action<Dictionary<string, object>> defender, Action<Dictionary<string, object>> attacker, bool drop = true)
		{
			Boot(HomeBaseShown);
			int defenderId = CYTATEC.instance.getUserId();
			PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
			Boot(HomeBaseShown);
			BuyFirstRig();
			Edit(defenderId, defender);
			Edit(CYTATEC.instance.getUserId(), r =>
			{
				Part(r, "player")[Player.PLAYER_INITIAL_TARGETS] = 0;
				((Dictionary<string, object>)r["data"])["meta"] = new Dictionary<string, object>
				{
					{ "s", new Dictionary<string, object> { { "65539", "e," + GameServer.Players.Now() + ",0," + defenderId } } },
				};
				attacker(r);
			});
			Boot(HomeBaseLoaded);
			Run("click Button Attack");
			Assert.True(RunUntil(() => Application.loadedLevelName == "MetaScene2" && HostProgram.FindByPath("Sectors/Sector X:11 Y:7") != null, 600));
			Run("click Sectors/Sector X:11 Y:7", "frames 3", "click SectorContextMenu(Clone)/Table/Button 1");
			Assert.True(RunUntil(() => Sleep() && Label("Label", "Button Attack") == "Attack", 1000));
			if (!drop)
			{
				return;
			}
			Run("click HUD/Button Attack", "wait 5", "click PVP/Button Loadout");
			Assert.True(RunUntil(() => HostProgram.FindByPath("DeployZone(Clone)") != null, 600));
			Run("press DeployZone(Clone)");
		}

		// The defender's walls on the cells from x0 to x1 and z0 to z1 (not included) that are on the edge of that box.
		static Action<Dictionary<string, object>> WallLine(int x0, int x1, int z0, int z1)
		{
			List<string> xs = new List<string>(), zs = new List<string>();
			for (int x = x0; x < x1; x++)
			{
				for (int z = z0; z < z1; z++)
				{
					if (x == x0 || x == x1 - 1 || z == z0 || z == z1 - 1)
					{
						xs.Add(x.ToString());
						zs.Add(z.ToString());
					}
				}
			}
			return r =>
			{
				Part(r, "world")["w"] = new Dictionary<string, object> { { "v", 1 }, { "w", new Dictionary<string, object>
					{ { "wall01", new Dictionary<string, object> { { "x", string.Join(",", xs) }, { "y", string.Join(",", zs) } } } } } };
				Part(r, "player")["i"] = new Dictionary<string, object> { { "wall01", 0 } };
			};
		}

		// A scout from the map shows the loot the target holds above its protection (1,500 of 4,000)
		// before any drop.
		[Fact]
		public void AScoutFromTheMapShowsTheTargetsAvailableLootBeforeAnyDrop()
		{
			string log = CaptureOutput(() =>
			{
				DropInAFightFromTheMap(r =>
				{
					Part(r, "player")["r"] = new List<object> { 4000, 4000, 50 };
					Part(r, "player")[Player.PLAYER_POINTS] = 0;
				}, r => { }, false);
				Assert.Equal("0/1,500", Label("Label_Resource"));
				Assert.Equal("0/1,500", Label("Label_Credits"));
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
