using System;
using System.Collections.Generic;
using System.IO;
using daltezo.chat;
using net;
using utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The chat: ChatController against the chat stand-in that the server stand-in starts, each player
	// signed in with the chat's keys of its session, as InitCYTATEC reads them.
	// The server stand-in (with its chat) on a free port, the client's addresses pointed at it, and
	// players logged in through the game's own client.
	public abstract class SocialTest : ConfigTest, IDisposable
	{
		protected GameServer.Server m_server;

		protected SocialTest()
		{
			m_server = GameServer.Server.Start(UnityEngine.Resources.Folder, Path.Combine(m_dataDir, "players"), 0);
			Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(m_server.Url));
			bool ready = false;
			Engine.ProcessManager.Init(pm => ready = true);
			Assert.True(RunUntil(() => ready, 10));
		}

		public new void Dispose()
		{
			m_server.Dispose();
			CYTATEC.reset();
			base.Dispose();
		}

		protected static object Reply(ResponsePromise promise)
		{
			object reply = null;
			promise.onSuccess = data => reply = data;
			Assert.True(RunUntil(() => reply != null, 200));
			return reply;
		}

		// Logs in as that player, or as a new one for 0, as CYTATEC.init does at the start.
		protected static int LogIn(int uid)
		{
			Dictionary<string, object> session = null;
			if (uid == 0)
			{
				PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
			}
			else
			{
				PlayerPrefs.SetInt(CYTATEC.PREF_USER_ID, uid);
			}
			CYTATEC.reset();
			CYTATEC.instance.OnInitSuccess = data => session = data;
			CYTATEC.instance.init();
			Assert.True(RunUntil(() => session != null, 200));
			return CYTATEC.instance.getUserId();
		}
	}

	public class ChatTests : SocialTest, IDisposable
	{
		public new void Dispose()
		{
			// the program's chat goes back to none
			ChatController.Instance.ChatConfig = new ChatConfig();
			ChatController.Instance.Reconnect();
			base.Dispose();
		}

		// A new player logs in as the start does, and a chat of its own takes the session's config.
		static ChatController NewPlayer()
		{
			PlayerPrefs.DeleteAll();
			CYTATEC.reset();
			ChatController.Instance.ChatConfig = new ChatConfig();
			new InitCYTATEC().Perform();
			Assert.True(RunUntil(() => ChatController.Instance.ChatConfig.hasServer(), 200));
			return new ChatController { ChatConfig = ChatController.Instance.ChatConfig };
		}

		static bool Run(Func<bool> condition, params ChatController[] chats)
		{
			return RunUntil(() =>
			{
				System.Threading.Thread.Sleep(5);
				foreach (ChatController chat in chats)
				{
					chat.update();
				}
				return condition();
			}, 400);
		}

		// Both connect, and join the global room as the connection does; its name.
		static string InTheGlobalRoom(ChatController first, ChatController second)
		{
			first.Connect();
			second.Connect();
			string global = first.GetGlobalChatroomName();
			Assert.True(Run(() => first.GetRoom(global).Joined && second.GetRoom(global).Joined, first, second));
			return global;
		}

		static List<string> Texts(ChatController chat, string room)
		{
			return chat.GetRoom(room).Messages.ConvertAll(m => m.PlayerName + ": " + m.Text);
		}

		[Fact]
		public void TwoPlayersInTheGlobalRoomExchangeMessagesAndAnEmptyOneIsNotSent()
		{
			ChatController first = NewPlayer();
			ChatController second = NewPlayer();
			string global = InTheGlobalRoom(first, second);
			Assert.Equal(EServiceState.CONNECTED, first.ServiceState);

			Assert.False(first.SendMessage(global, " "));
			Assert.True(first.SendMessage(global, "hello"));
			Assert.True(Run(() => second.GetRoom(global).Messages.Count == 1, first, second));
			Assert.True(second.SendMessage(global, "hi"));
			Assert.True(Run(() => first.GetRoom(global).Messages.Count == 2 && second.GetRoom(global).Messages.Count == 2, first, second));

			string[] expected = { "Commander 10000: hello", "Commander 10001: hi" };
			Assert.Equal(expected, Texts(first, global));
			Assert.Equal(expected, Texts(second, global));
			ChatMessage hi = first.GetRoom(global).Messages[1];
			Assert.Equal(10001, hi.PlayerId);
			Assert.Equal(first.GetJid("10001"), hi.Jid);
			Assert.Equal(2, first.ChatMessageManager.getUnreadCount(global));
			// no alliance, no alliance room; a room of another's alliance is refused
			Assert.Null(first.GetAllianceChatroomName());
			first.JoinRoom("nosuch@" + first.ChatConfig.ChatServiceName);
			Assert.False(Run(() => first.GetRoom("nosuch@" + first.ChatConfig.ChatServiceName).Joined, first));
		}

		[Fact]
		public void AMutedPlayersMessagesAreNotShownTheMuteIsKeptOnTheServerAndLiftedByUnmute()
		{
			ChatController first = NewPlayer();
			ChatController second = NewPlayer();
			string global = InTheGlobalRoom(first, second);

			string jid = first.GetJid("10001");
			first.MuteChatParticipant(jid, "Commander 10001");
			Assert.True(first.IsMuted(jid));
			second.SendMessage(global, "muted");
			first.SendMessage(global, "mine");
			Assert.True(Run(() => second.GetRoom(global).Messages.Count == 2 && first.GetRoom(global).Messages.Count == 1, first, second));
			Assert.Equal(new[] { "Commander 10000: mine" }, Texts(first, global));

			// the next connection reads the mute back from the roster's "blocked" group
			ChatController again = new ChatController { ChatConfig = first.ChatConfig };
			again.Connect();
			Assert.True(Run(() => again.IsMuted(jid), again));
			Assert.Equal("Commander 10001", again.GetBuddyManager().GetBuddyList().GetBuddy(jid).Name);

			again.UnmuteChatParticipant(jid, "Commander 10001");
			Assert.True(Run(() => again.GetRoom(global).Joined, again, second));
			second.SendMessage(global, "heard");
			Assert.True(Run(() => again.GetRoom(global).Messages.Count == 1, again, second));
			Assert.Equal(new[] { "Commander 10001: heard" }, Texts(again, global));
			ChatController third = new ChatController { ChatConfig = first.ChatConfig };
			third.Connect();
			Assert.True(Run(() => third.ServiceState == EServiceState.CONNECTED && third.GetBuddyManager().GetBuddyList().Count == 1, third));
			Assert.False(third.IsMuted(jid));
		}

		// The HUD's chat panel opens the window: the lobby's global room, where a message is sent and
		// shown, and an empty line is not sent.
		[Fact]
		public void TheChatWindowEntersTheGlobalRoomWhereWhatIsWrittenIsShown()
		{
			EngineHost.RegisterScene("Scene", () => CoreRulesScene.BuildUi());
			EngineHost.LoadScene("Scene");
			NGUIUtils.SceneInit();
			NewPlayer();
			world.Player.load(new Dictionary<string, object>(), world.UserSerialization.ELocation.Home).Alliance = "";
			world.alliance.Alliance.readPlayerAlliance();
			ChatController.Instance.Connect();
			ChatUIController.Create();
			string global = ChatController.Instance.GetGlobalChatroomName();
			Assert.True(Run(() => ChatController.Instance.GetRoom(global).Joined));
			foreach (string line in new[] { "click Button Chat", "frames 2", "click Global Room/Button Enter", "frames 2",
				"type Room/Input hello", "click Room/Button Send" })
			{
				HostProgram.Execute(line, TextWriter.Null);
			}
			Assert.True(Run(() => HostProgram.FindByPath("Room/Scroll View/Table/Message 1") != null));
			UILabel text = HostProgram.FindByPath("Message 1/Label Text").GetComponent<UILabel>();
			Assert.Equal("hello", text.text);
			Assert.Single(ChatController.Instance.GetRoom(global).Messages);
			Assert.Null(HostProgram.FindByPath("Room/Scroll View/Table/Message 2"));
		}

		[Fact]
		public void AChatWithoutTheSessionsTokenIsRefused()
		{
			ChatController first = NewPlayer();
			first.ChatConfig.Password = "not the token";
			first.Connect();
			Assert.True(Run(() => first.ServiceState == EServiceState.UNAVAILABLE, first));
		}
	}

	// The player card, opened on a fellow member of the viewer's alliance: the rank buttons that the
	// viewer's rank and rights give, on the card's shape.
	public class PlayerCardTests : SocialTest
	{
		public PlayerCardTests()
		{
			EngineHost.RegisterScene("Scene", () => CoreRulesScene.BuildUi());
			EngineHost.LoadScene("Scene");
			NGUIUtils.SceneInit();
		}

		// Logs in as that player (a new one for 0), with its home base's alliance read as the start
		// reads it.
		static int LogIn(int uid, string allianceId)
		{
			LogIn(uid);
			world.Player.load(new Dictionary<string, object>(), world.UserSerialization.ELocation.Home).Alliance = allianceId;
			bool read = allianceId == null;
			world.alliance.Alliance.readPlayerAlliance(result => read = true);
			Assert.True(RunUntil(() => read, 200));
			return CYTATEC.instance.getUserId();
		}

		static string[] Card(int target, string allianceId)
		{
			// the card open before goes (a second tap on its player only closes it)
			UI.UIDispatcher.playerCardClose();
			UI.PlayerCardController.Create(null, new UI.PlayerInfo { PlayerId = target, AllianceId = allianceId, PlayerName = "Commander " + target },
				UI.PlayerCardController.AnchorPosition.Left, UI.PlayerCardController.ArrowPosition.Left);
			EngineHost.RunFrames(2);
			List<string> buttons = new List<string>();
			foreach (Transform row in GameObject.Find("Alliance Context Menu(Clone)").transform.Find("Table"))
			{
				UILabel label = row.GetComponentInChildren<UILabel>();
				if (label != null)
				{
					buttons.Add(label.text);
				}
			}
			return buttons.ToArray();
		}

		static string[] Buttons(params string[] keys)
		{
			return Array.ConvertAll(keys, key => Localizer.lookup("ui", "playercard_" + key));
		}

		[Fact]
		public void TheLeaderPromotesDemotesAndKicksAViceLeaderKicksOnlyThoseBelowAndAMemberNeither()
		{
			Assert.True(Loaded());
			int leader = LogIn(0, null);
			string alliance = world.alliance.Alliance.load(Reply(rpc.Alliance.create("IRN", "Iron", null))).Info.Id;
			int vice = LogIn(0, null);
			Reply(rpc.Alliance.join(alliance, vice));
			int member = LogIn(0, null);
			Reply(rpc.Alliance.join(alliance, member));
			int outsider = LogIn(0, null);
			LogIn(leader, alliance);
			bool promoted = false;
			world.alliance.Alliance.PlayerAlliance.promotemember(vice, result => promoted = result.isOK());
			Assert.True(RunUntil(() => promoted, 200));

			LogIn(leader, alliance);
			Assert.Equal(Buttons("visit", "test_defence", "ping", "promote", "demote", "kick"), Card(vice, alliance));
			Assert.Equal(Buttons("visit", "test_defence", "ping", "promote", "kick"), Card(member, alliance));
			LogIn(vice, alliance);
			Assert.Equal(Buttons("visit", "test_defence", "ping", "kick"), Card(member, alliance));
			Assert.Equal(Buttons("visit", "test_defence", "ping"), Card(leader, alliance));
			LogIn(member, alliance);
			Assert.Equal(Buttons("visit", "test_defence", "ping"), Card(vice, alliance));
			// a player of no alliance: the leader invites it
			LogIn(leader, alliance);
			Assert.Equal(Buttons("visit", "invite"), Card(outsider, null));
		}

		// The alliance window that a change of scene leaves (the card's test of defences) takes its pages
		// with it: the alliance read again at the home base rebuilds none of them.
		[Fact]
		public void TheAllianceWindowLeftByASceneChangeIsNotRebuiltByTheNextReadOfTheAlliance()
		{
			Assert.True(Loaded());
			settings.AllianceFlag.Init(ConfigManager.config);
			int leader = LogIn(0, null);
			string alliance = world.alliance.Alliance.load(Reply(rpc.Alliance.create("IRN", "Iron", null))).Info.Id;
			LogIn(leader, alliance);
			world.ui.AllianceScreenController.Create(null);
			EngineHost.RunFrames(5);
			Assert.NotNull(GameObject.Find("Alliance Profile(Clone)"));
			EngineHost.LoadScene("Scene");
			EngineHost.RunFrames(1);
			bool read = false;
			world.alliance.Alliance.readPlayerAlliance(result => read = true);
			Assert.True(RunUntil(() => read, 200));
		}
	}

	// The friends: the players behind the signed-in Play Games account's friends, as the alliance's
	// friends page asks the server for them.
	public class FriendsTests : SocialTest, IDisposable
	{
		public new void Dispose()
		{
			Platform.PlayGameServicesManager.signOut();
			Environment.SetEnvironmentVariable("GAME_PLAY_GAMES_ID", null);
			Environment.SetEnvironmentVariable("GAME_PLAY_GAMES_FRIENDS", null);
			base.Dispose();
		}

		// A new player logs in, signs in to Play Games as the account of that id and links it.
		static int NewLinkedPlayer(string playGamesId)
		{
			LogIn(0);
			Platform.PlayGameServicesManager.signOut();
			Environment.SetEnvironmentVariable("GAME_PLAY_GAMES_ID", playGamesId);
			Platform.PlayGameServicesManager.init(() => { }, message => Assert.Fail(message), true);
			Assert.Equal(true, Reply(rpc.User.link()));
			return CYTATEC.instance.getUserId();
		}

		[Fact]
		public void APlayGamesFriendWhoPlaysIsListedWithoutAnAlliance()
		{
			int friend = NewLinkedPlayer("gpgs-friend");
			NewLinkedPlayer("gpgs-other");
			Environment.SetEnvironmentVariable("GAME_PLAY_GAMES_FRIENDS", "gpgs-friend,gpgs-nobody");
			bool loaded = false;
			Platform.PlayGameServicesManager.loadFriends(() => loaded = true);
			Assert.True(RunUntil(() => loaded, 200));

			List<int> friends = world.ui.AllianceUtils.getFriends();
			Assert.Equal(new[] { friend }, friends.ToArray());
			Dictionary<string, object> match = (Dictionary<string, object>)Reply(rpc.PVP.match(friends.Count, friends.ToArray()));
			Dictionary<string, object> found = (Dictionary<string, object>)Assert.Single(match).Value;
			Assert.True(world.ui.AllianceUtils.isFriendValid(found));
			Assert.Null(settings.SettingsReader.getPossibleString(found, "a_id"));
		}
	}
}
