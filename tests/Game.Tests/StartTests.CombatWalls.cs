using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// Walls in a fight: they are shot down, and the way opens where they stood.
	public partial class StartTests
	{
		// In a fight from the map, the defender's base is walled all round (x and z 11 to 28): the rig sent
		// at the turret (20, 26) walks round to the cell nearest it, shoots a wall down and goes through the gap
		// to the turret, never on a standing wall's cell; the walls left stand. The fight quit, the wall shot
		// down is the invasion's: the defender's next start, and the one after it, show it destroyed, the others
		// standing.
		[Fact]
		public void ARigShootsAWallDownAndGoesThroughTheGap()
		{
			string log = CaptureOutput(() =>
			{
				DropInAFightFromTheMap(WallLine(11, 29, 11, 29), r => { });
				Run("wait 3", "press Turret02_01(Clone)");
				Transform rig = Engine.ObjectManager.instance.PlayerMechs[0].transform;
				bool inside = false;
				int gap = 0;
				for (int frame = 0; frame < 1500 && !inside; frame++)
				{
					EngineHost.RunFrames(1);
					int x = Mathf.RoundToInt(rig.position.x), z = Mathf.RoundToInt(rig.position.z);
					Assert.False(WorldGrid.instance.isObstruction(x, z), "the rig on the cell " + x + "," + z);
					inside = x > 11 && x < 28 && z > 11 && z < 28;
					gap = x >= 11 && x <= 28 && z >= 11 && z <= 28 && !inside ? x * 100 + z : gap;
				}
				Assert.True(inside, rig.position.ToString());
				Assert.True(WorldGrid.instance.isObstruction(11, 20) && WorldGrid.instance.isObstruction(20, 11));
				Assert.True(WallManager.Instance.isDestroyed(gap / 100, gap % 100));

				int defender = combat.CombatState.TargetUserId;
				combat.CombatDispatcher.instance.OnEnd(true, false);
				Assert.True(RunUntil(() => Sleep() && combat.CombatComplete.Complete, 600));
				PlayerPrefs.SetInt(net.CYTATEC.PREF_USER_ID, defender);
				Boot(HomeBaseLoaded);
				Assert.True(WallManager.Instance.isDestroyed(gap / 100, gap % 100) && !WallManager.Instance.isDestroyed(11, 20));
				Boot(HomeBaseLoaded);
				Assert.True(WallManager.Instance.isDestroyed(gap / 100, gap % 100));
			});
			Assert.DoesNotContain("Exception", log);
		}

		// In a fight from the map, a ring of 16 walls (x 24 to 28, z 10 to 14) stands round the point (26, 12):
		// the rig sent there stops at the cell nearest it outside, (26, 15), shoots the wall in front of it down
		// and goes through the gap to its point.
		[Fact]
		public void ARigSentInsideARingOfWallsGoesThroughTheGapToItsPoint()
		{
			string log = CaptureOutput(() =>
			{
				DropInAFightFromTheMap(WallLine(24, 29, 10, 15), r => { });
				Run("wait 3");
				Input.Tap(Camera.main.WorldToScreenPoint(new Vector3(26f, 0f, 12f)));
				Transform rig = Engine.ObjectManager.instance.PlayerMechs[0].transform;
				Assert.True(RunUntil(() => Sleep() && Vector2.Distance(new Vector2(rig.position.x, rig.position.z), new Vector2(26f, 12f)) < 0.5f, 1500), rig.position.ToString());
				Assert.True(WallManager.Instance.isDestroyed(26, 14));
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
