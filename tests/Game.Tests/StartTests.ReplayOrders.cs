using System;
using System.Collections.Generic;
using combat;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A replay gives the recorded orders where the live fight gave them.
	public partial class StartTests
	{
		// A fight from the map with two move orders, watched again from the defender's log: the replay gives the
		// orders after the units' pass of their frame, as the fight did, and destroys what the fight destroyed, in
		// the same order and at the same times of the fight's clock; its timer counts down as the fight's did.
		[Fact]
		public void AReplayDestroysTheStructuresThatTheFightDestroyedAtTheirTimes()
		{
			List<string> live = new List<string>(), replayed = new List<string>(), falls = live;
			CombatDispatcher.onDataEvent killed = data => falls.Add(Engine.ObjectManager.instance.getEntry(((CombatDispatcher.UnitKilledData)data).id).obj.name
				+ " at " + CombatState.Replay.Time.ToString("F2"));
			List<int> timers = new List<int>();
			CombatDispatcher.onEvent end = () =>
			{
				falls.Add("end");
				string[] time = Label("Label", "Timer").Split(':');
				timers.Add(int.Parse(time[0]) * 60 + int.Parse(time[1]));
			};
			CombatDispatcher.instance.OnUnitKilled += killed;
			CombatDispatcher.instance.OnCombatComplete += end;
			string log;
			try
			{
				log = CaptureOutput(() =>
				{
					DropInAFightFromTheMap(r => { }, r => { });
					Run("wait 2", "press Extractor01(Clone)", "wait 20", "press CommandShip01(Clone)");
					Assert.True(RunUntil(() => live.Contains("end"), 6000));
					Assert.True(RunUntil(() => Sleep() && CombatComplete.Complete, 600));
					PlayerPrefs.SetInt(net.CYTATEC.PREF_USER_ID, CombatState.TargetUserId);
					Boot(HomeBaseLoaded);
					falls = replayed;
					Run("click HUD/Popup List/2 Log", "wait 1", "click 000/RungLog/Button04");
					Assert.True(RunUntil(() => replayed.Contains("end"), 6000));
					Assert.True(RunUntil(() => HomeBaseLoaded(null), 600));
				});
			}
			finally
			{
				CombatDispatcher.instance.OnUnitKilled -= killed;
				CombatDispatcher.instance.OnCombatComplete -= end;
			}
			Assert.Equal(live, replayed);
			Assert.InRange(timers[1], timers[0] - 1, Math.Min(timers[0] + 1, 179));
			Assert.DoesNotContain("Exception", log);
		}
	}
}
