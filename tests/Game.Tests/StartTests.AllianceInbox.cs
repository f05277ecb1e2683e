using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The alliance's rows of the inbox: served as a player's message, and counted until read.
	public partial class StartTests
	{
		// The player's inbox with an alliance's invitation, as the server stand-in's invite leaves it, then a start.
		void BootWithAnInvitation()
		{
			Boot(HomeBaseShown);
			StoredState((stored, player) => stored["inbox"] = MiniJSON.Json.Deserialize("[{\"id\":1,\"type\":\"alinv\"," +
				"\"data\":{\"allianceid\":\"a1\",\"name\":\"Iron\",\"message\":\"Join us\"},\"action\":200,\"message\":\"Join us\"," +
				"\"from_user_id\":10000,\"from_user_name\":\"Rook\",\"name\":\"Rook\",\"stamp\":" + GameServer.Players.Now() + "}]"));
			Boot(HomeBaseShown);
		}

		// The invitation's row shows its sender and text on the message's rung, and its Delete deletes it
		// on the server; the log, left without a row, says so.
		[Fact]
		public void AnAllianceInvitationsRowGetsTheMessagesHandler()
		{
			BootWithAnInvitation();
			HostProgram.Execute("click Popup List/2 Log", TextWriter.Null);
			EngineHost.RunFrames(5);
			Assert.Equal("Rook:Join us", RowLabel("000", "RungMessage", "Label PlayerName"));
			Assert.Equal("Delete", RowLabel("000", "RungMessage", "Button04"));

			HostProgram.Execute("click 000/RungMessage/Button04", TextWriter.Null);
			HostProgram.Execute("wait 2", TextWriter.Null);
			Assert.Empty((List<object>)StoredPlayer()["inbox"]);
			Assert.Equal("No messages yet.", Label("Label Empty"));
		}

		// A message is counted on the log's badge until the log shows it; the server keeps it read, so
		// the next start does not count it again.
		[Fact]
		public void AReadInvitationIsNotCountedAgainAfterARestart()
		{
			BootWithAnInvitation();
			Assert.NotNull(HostProgram.FindByPath("Popup List/2 Log/Badge"));
			HostProgram.Execute("click Popup List/2 Log", TextWriter.Null);
			EngineHost.RunFrames(5);
			HostProgram.Execute("click Inbox(Clone)/Button Close", TextWriter.Null);
			HostProgram.Execute("wait 2", TextWriter.Null);
			Assert.Null(HostProgram.FindByPath("Popup List/2 Log/Badge"));

			Boot(HomeBaseShown);
			Assert.Null(HostProgram.FindByPath("Popup List/2 Log/Badge"));
		}
	}
}
