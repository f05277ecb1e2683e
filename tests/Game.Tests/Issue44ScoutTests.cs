using System.Collections.Generic;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// Issue 44: a scout's available loot.
	public partial class StartTests
	{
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
