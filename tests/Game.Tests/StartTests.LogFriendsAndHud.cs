using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The log's scout row, the empty friends' list and the HUD's count, from the home base.
	public partial class StartTests
	{
		// A visit's entry, as Scout leaves it: its header, the visitor and the time, and no rung.
		[Fact]
		public void AScoutsRowShowsItsHeaderTheVisitorAndTheTimeWithNoRung()
		{
			Boot(HomeBaseShown);
			StoredState((stored, player) => stored["inbox"] = MiniJSON.Json.Deserialize("[{\"id\":1,\"type\":\"scout\",\"data\":\"true\"," +
				"\"from_user_id\":10001,\"from_user_name\":\"Rook\",\"stamp\":" + GameServer.Players.Now() + "}]"));
			Boot(HomeBaseShown);
			Run("click Popup List/2 Log", "frames 5");
			Assert.Equal("Scouted", Label("Label Header", "000"));
			Assert.Equal("Rook", Label("Label Desc", "000"));
			Assert.NotNull(Label("Label Time", "000"));
			Assert.Null(HostProgram.FindByPath("000/RungLog") ?? HostProgram.FindByPath("000/RungMessage") ?? HostProgram.FindByPath("000/RungReward"));
		}

		// Before signing in, the friends' page shows the connect window and no row.
		[Fact]
		public void TheFriendsPageBeforeSigningInShowsNoRow()
		{
			BootPastTheBuildMenu("[1000,1000,1000]", 3);
			Run("click Button Alliance", "frames 30", "click Button Alliance Friends", "frames 10");
			Assert.Equal("Connect to see which of your friends play.", Label("Label Body", "Alliance Friends"));
			Assert.Null(HostProgram.FindByPath("Alliance Friends/Scroll View/Table/Row 1"));
		}

		// The log's count sits in its badge: read, the HUD shows no count.
		[Fact]
		public void TheReadLogLeavesNoCountOnTheHud()
		{
			BootWithAnInvitation();
			Assert.Equal("1", Label("Label", "Badge"));
			Run("click Popup List/2 Log", "frames 5", "click Inbox(Clone)/Button Close", "wait 2");
			Assert.Null(HostProgram.FindByPath("Popup List/2 Log/Badge/Label"));
			Assert.Null(HostProgram.FindByPath("Popup List/0 Main/Badge/Label"));
		}
	}
}
