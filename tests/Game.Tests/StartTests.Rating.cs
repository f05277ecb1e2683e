using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The rating prompt's answer, kept by the server.
	public partial class StartTests
	{
		// "Don't ask again" after a rank-up is kept in the player's saved blob with the rank asked at,
		// and the next start reads it back: a later rank asks no more.
		[Fact]
		public void TheRatingAnswerIsKeptInThePlayersSavedBlobAndReadBack()
		{
			BootPastTheBuildMenu("[5000,5000,500]", 2);
			foreach (string line in new[] { "click HUD/CommandRank Button", "frames 10", "click CommandRanks(Clone)/Button", "wait 2", "click RankUp(Clone)/Button01", "wait 3", "click ModalWindow_03/Button 1", "wait 2" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Dictionary<string, object> rated = (Dictionary<string, object>)StoredState()["rg"];
			Assert.Equal(true, rated["d"]);
			Assert.Equal(3L, Convert.ToInt64(rated["r"]));

			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			Player.getPlayer(UserSerialization.ELocation.Home).RateGame.setPlayerRank(4);
			Assert.False(RateGameData.ShowScreen);
		}

		// A second tap on the prompt while it closes is ignored: the back key keeps a handler and
		// only the first answer counts.
		[Fact]
		public void ASecondTapOnTheClosingRatingPromptIsIgnored()
		{
			BootPastTheBuildMenu("[5000,5000,500]", 2);
			foreach (string line in new[] { "click HUD/CommandRank Button", "frames 10", "click CommandRanks(Clone)/Button", "wait 2", "click RankUp(Clone)/Button01", "wait 3", "click ModalWindow_03/Button Close", "click ModalWindow_03/Button 1", "wait 2" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.NotNull(Engine.ProcessManager.onBack);
			Assert.Equal(false, ((Dictionary<string, object>)StoredState()["rg"])["d"]);
		}
	}
}
