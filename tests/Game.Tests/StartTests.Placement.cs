using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The home base's structures on the grid's cells: let go only where their footprint is free, and a
	// base that a replay which can't be had gives back as it was.
	public partial class StartTests
	{
		// A turret moved onto the command ship is refused (nothing saved, back where it stood); a new one
		// let go there stays held, unbought, until it is let go on a free place, on whole cells.
		[Fact]
		public void AStructureLetGoOnTheCommandShipIsNotSavedAndANewOneStaysHeldUntilLetGoOnAFreePlace()
		{
			string log = CaptureOutput(() =>
			{
				Boot(HomeBaseShown);
				Play("wait 20", "click Turret02_01(Clone)", "frames 5", "click ContextMenu(Clone)/Grid/ui:move", "frames 2", "drag 640,480 640,540", "wait 1");
				Assert.Equal("20,0,26,0", Structure(Stored("world"), 5)["p"]);
				Assert.Equal(new Vector3(20f, 0f, 26f), HostProgram.FindByPath("Turret02_01(Clone)").transform.position);

				Play("click HUD/Button Shop", "frames 5", "click TabBar/Table/Tab(Clone)", "frames 5", "click ContentView Phone/Table/Item/Image Button", "frames 5",
					"drag 600,440 640,540", "wait 1");
				Assert.Null(Structure(Stored("world"), 6));
				Assert.Equal("1,000", Label("Label PlayerCredits"));
				Play("drag 640,540 640,480", "wait 1");
				Assert.StartsWith("13,0,13,", Structure(Stored("world"), 6)["p"].ToString());
			});
			Assert.DoesNotContain("non-empty", log);
		}

		// The inbox's Replay of an invasion whose record the server doesn't keep shows the notice, and the
		// base is no longer left: the next structure built takes its cells with no grid collision.
		[Fact]
		public void AfterTheInboxsReplayOfAnUnknownInvasionTheNextStructureBuiltTakesItsCells()
		{
			Boot(HomeBaseShown);
			StoredState((stored, player) =>
			{
				stored["inbox"] = MiniJSON.Json.Deserialize("[{\"id\":1,\"type\":\"inv\",\"data\":{\"t\":95,\"lr\":[120,40],\"cr\":3},\"metadata\":\"nosuchcode\"," +
					"\"from_user_id\":10001,\"from_user_name\":\"Rook\",\"stamp\":" + GameServer.Players.Now() + "}]");
				player["p"] = 0L;
			});
			Boot(HomeBaseShown);
			string log = CaptureOutput(() =>
			{
				Play("wait 20", "click HUD/Popup List/2 Log", "wait 1", "click 000/RungLog/Button04", "wait 2");
				Assert.Equal("This replay is no longer available.", Label("Message"));
				Play("click Alert(Clone)/1Button/Button01", "wait 1", "click Inbox(Clone)/Button Close", "wait 1", "click HUD/Button Shop", "frames 5",
					"click TabBar/Table/Tab(Clone)", "frames 5", "click ContentView Phone/Table/Item/Image Button", "frames 5", "click Main Camera", "wait 2");
				Assert.Equal("build", StateOf("Turret02_01(Clone)#2"));
			});
			Assert.DoesNotContain("non-empty", log);
		}
	}
}
