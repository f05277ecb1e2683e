using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// Issue 44's walls in a fight: an order that a wall cut short goes on once the wall falls.
	public partial class StartTests
	{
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
