using System.Collections.Generic;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The inbox's numbers and the kick's row, as the server stand-in gives them to the client.
	public partial class StartTests
	{
		// A start as that player (a new one for 0) until its home base shows; its id.
		static int BootAs(int uid)
		{
			if (uid == 0)
			{
				PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
			}
			else
			{
				PlayerPrefs.SetInt(CYTATEC.PREF_USER_ID, uid);
			}
			Boot(log => Application.loadedLevelName == "WorldScene" && !TitleInstance.isActive() && Label("Label PlayerCredits") != null);
			return CYTATEC.instance.getUserId();
		}

		static string Reply(ResponsePromise promise)
		{
			object reply = null;
			promise.onSuccess = data => reply = data;
			Assert.True(RunUntil(() => reply != null, 200));
			return reply is Dictionary<string, object> ? ((Dictionary<string, object>)reply)["_id"].ToString() : null;
		}

		// The invited player deletes its only entry; the next invitation takes a new id and is counted.
		[Fact]
		public void AnInvitationAfterTheOnlyEntryWasDeletedIsCounted()
		{
			int leader = BootAs(0);
			string alliance = Reply(rpc.Alliance.createAndModify("IRN", "Iron", null, "invite_only", null, null, 0));
			int invited = BootAs(0);
			BootAs(leader);
			Reply(rpc.Alliance.invite(alliance, "Join us", invited, null));
			BootAs(invited);
			Run("click Popup List/2 Log", "frames 5", "click 000/RungMessage/Button04", "wait 2", "click Inbox(Clone)/Button Close", "wait 2");
			Assert.Null(HostProgram.FindByPath("Popup List/2 Log/Badge"));

			BootAs(leader);
			Reply(rpc.Alliance.invite(alliance, "Join us", invited, null));
			BootAs(invited);
			Assert.NotNull(HostProgram.FindByPath("Popup List/2 Log/Badge"));
		}

		// A kicked member's next start has no alliance and its log shows the kick.
		[Fact]
		public void AKickedMembersNextStartDropsTheAllianceAndShowsTheKick()
		{
			int leader = BootAs(0);
			string alliance = Reply(rpc.Alliance.create("IRN", "Iron", null));
			int member = BootAs(0);
			Reply(rpc.Alliance.join(alliance, member));
			BootAs(leader);
			Reply(rpc.Alliance.remove(alliance, member));
			BootAs(member);
			Assert.True(string.IsNullOrEmpty(Player.getPlayer(UserSerialization.ELocation.Home).Alliance));
			Run("click Popup List/2 Log", "frames 5");
			Assert.Equal("Kicked", Label("Label Header", "000"));
			Assert.Equal("You were kicked from Iron.", Label("Label Desc", "000"));
		}
	}
}
