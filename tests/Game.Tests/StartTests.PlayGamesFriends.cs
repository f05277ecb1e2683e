using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	// The Play Games friends of a linked player, read again at every start.
	public partial class StartTests
	{
		// Linked from the settings, the next start (a new run: no friends in memory) reads the friends.
		[Fact]
		public void APlayerLinkedToPlayGamesHasItsFriendsReadAtTheStart()
		{
			Environment.SetEnvironmentVariable("GAME_PLAY_GAMES_FRIENDS", "gpgs-friend");
			try
			{
				BootPastTheBuildMenu("[500,1000,50]", 1);
				foreach (string line in new[] { "click HUD/Button Settings", "frames 5", "click Google/Button", "wait 2" })
				{
					HostProgram.Execute(line, TextWriter.Null);
				}
				Platform.PlayGameServicesManager.friends.Clear();
				Boot(HomeBaseShown);
				Assert.True(Platform.PlayGameServicesManager.friends.ContainsKey("gpgs-friend"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_PLAY_GAMES_FRIENDS", null);
				Platform.PlayGameServicesManager.signOut();
			}
		}
	}
}
