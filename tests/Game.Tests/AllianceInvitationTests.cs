using System.Collections.Generic;
using System.IO;
using net;
using UnityEngine;
using utils;
using world;
using world.alliance;
using world.ui;
using Xunit;

namespace Game.Tests
{
	// The alliance's invitation, from the inviter to the invited player's inbox and its join, and the
	// alliance window's header after a kick, through the client against the server stand-in.
	public class AllianceInvitationTests : SocialTest
	{
		public AllianceInvitationTests()
		{
			EngineHost.RegisterScene("Scene", () => new GameObject("Popup List").transform.parent = CoreRulesScene.BuildUi().transform.Find("HUD"));
			EngineHost.LoadScene("Scene");
			NGUIUtils.SceneInit();
			Assert.True(Loaded());
			settings.AllianceFlag.Init(ConfigManager.config);
			AllianceScreenController.ViewAllianceId = null;
		}

		// Logs in as that player (a new one for 0), with its home base's alliance read as the start reads it.
		static int LogIn(int uid, string allianceId)
		{
			LogIn(uid);
			Player.load(new Dictionary<string, object>(), UserSerialization.ELocation.Home).Alliance = allianceId;
			bool read = false;
			Alliance.readPlayerAlliance(result => read = true);
			Assert.True(RunUntil(() => read, 200));
			return CYTATEC.instance.getUserId();
		}

		static string Text(string path)
		{
			return ((UILabel)HostProgram.FindByPath(path).GetComponent(typeof(UILabel))).text;
		}

		// The leader invites a player by name; at its next start the invitation is counted and shown in
		// its inbox by the alliance's texts, and the alliance's page joins it to the invite-only alliance.
		[Fact]
		public void AnInvitedPlayerFindsTheInvitationInItsInboxAndJoinsTheInviteOnlyAllianceFromItsPage()
		{
			int leader = LogIn(0, null);
			string alliance = Alliance.load(Reply(rpc.Alliance.createAndModify("IRN", "Iron", null, "invite_only", null, null, 0))).Info.Id;
			int invited = LogIn(0, null);
			LogIn(leader, alliance);
			bool sent = false;
			Alliance.PlayerAlliance.invite(0, "Commander " + invited, "Join us", result => sent = result.isOK());
			Assert.True(RunUntil(() => sent, 200));

			LogIn(invited, null);
			UserSerialization.InboxData = null;
			WorldDispatcher.inboxUpdated(Reply(rpc.Transaction.inbox(-1, null, null)));
			UI.SocialNotifs notifs = new UI.SocialNotifs(UserSerialization.InboxData);
			Assert.Equal(1, notifs.Messages);
			InboxController.Create(notifs, null);
			EngineHost.RunFrames(2);
			Assert.Equal(Localizer.lookup("alliances", "inviteHeader"), Text("000/Label Header"));
			Assert.Equal(Localizer.lookup("alliances", "invite", new Dictionary<string, string> { { "name", "Commander " + leader }, { "msg", "Join us" } }), Text("000/Label Desc"));

			AllianceScreenController.ViewAllianceId = alliance;
			AllianceScreenController.Create(null);
			EngineHost.RunFrames(5);
			HostProgram.Execute("click Alliance Profile(Clone)/Button Join", TextWriter.Null);
			Assert.True(RunUntil(() => Text("Alliance Info/Label Members") == "2/30", 200));
			Assert.Equal(alliance, Player.getPlayer(UserSerialization.ELocation.Home).Alliance);
		}

		// The card's kick changes the alliance: the window's header reads the new count, as its page does.
		[Fact]
		public void AfterAKickTheAllianceWindowsHeaderReadsTheNewCount()
		{
			int leader = LogIn(0, null);
			string alliance = Alliance.load(Reply(rpc.Alliance.create("IRN", "Iron", null))).Info.Id;
			int member = LogIn(0, null);
			Reply(rpc.Alliance.join(alliance, member));
			LogIn(leader, alliance);
			AllianceScreenController.Create(null);
			EngineHost.RunFrames(5);
			Assert.Equal("2/30", Text("Alliance Info/Label Members"));
			Alliance.PlayerAlliance.remove(member);
			Assert.True(RunUntil(() => Text("Alliance Info/Label Members") == "1/30", 200));
		}
	}
}
