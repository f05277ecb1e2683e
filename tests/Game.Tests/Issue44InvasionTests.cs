using System.Linq;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// Issue 44's defender after an invasion: the walls shot down are kept.
	public partial class StartTests
	{
		// The walls that a fight from the map shot down in the defender's ring (x and z 11 to 28) are still
		// destroyed at the defender's second start, once the invasion is done.
		[Fact]
		public void TheWallsAnInvasionShotDownAreStillDestroyedAtTheSecondStart()
		{
			string log = CaptureOutput(() =>
			{
				string Destroyed() => string.Join(" ", Enumerable.Range(11, 18).SelectMany(x => Enumerable.Range(11, 18)
					.Where(z => WallManager.Instance.isDestroyed(x, z)).Select(z => x + "," + z)));
				DropInAFightFromTheMap(WallLine(11, 29, 11, 29), r => { });
				Run("wait 3", "press Turret02_01(Clone)");
				Assert.True(RunUntil(() => Destroyed() != "", 1500));
				string shot = Destroyed();
				int defender = combat.CombatState.TargetUserId;
				combat.CombatDispatcher.instance.OnEnd(true, false);
				Assert.True(RunUntil(() => Sleep() && combat.CombatComplete.Complete, 600));
				PlayerPrefs.SetInt(net.CYTATEC.PREF_USER_ID, defender);
				Boot(HomeBaseLoaded);
				Assert.Equal(shot, Destroyed());
				Boot(HomeBaseLoaded);
				Assert.Equal(shot, Destroyed());
			});
			Assert.DoesNotContain("Exception", log);
		}
	}
}
