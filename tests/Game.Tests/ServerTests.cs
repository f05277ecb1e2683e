using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using utils;
using net;
using UnityEngine;
using world;
using Xunit;

namespace Game.Tests
{
	// The server stand-in's RPC part, through the game's own client (net.CYTATEC and the rpc classes)
	// on the stand-in loop.
	public class ServerTests : SocialTest
	{
		Dictionary<string, object> m_session;

		// A fresh client logs in as CYTATEC.init does at the start (with the uid and password it keeps
		// in PlayerPrefs, creating the player the first time).
		void LogIn()
		{
			m_session = null;
			CYTATEC.reset();
			CYTATEC.instance.OnInitSuccess = data => m_session = data;
			CYTATEC.instance.OnInitFailure = message => Assert.Fail(message);
			CYTATEC.instance.init();
			Assert.True(RunUntil(() => m_session != null, 200));
		}

		new static object Reply(ResponsePromise promise)
		{
			object reply = null;
			promise.onSuccess = data => reply = data;
			RunUntil(() => reply != null || GameObject.Find("Fatal") != null, 200);
			return reply;
		}

		static string FatalHeader()
		{
			GameObject go = GameObject.Find("Fatal");
			return go == null ? null : go.transform.Find("Label Header").GetComponent<UILabel>().text;
		}

		[Fact]
		public void ANewPlayerIsCreatedLoggedInSavedAndReadBackAndTheNextLoginIsThatPlayer()
		{
			LogIn();
			int uid = CYTATEC.instance.getUserId();
			Assert.True(uid > 0);
			Assert.Equal(uid, PlayerPrefs.GetInt(CYTATEC.PREF_USER_ID));
			Assert.False(CYTATEC.instance.isUserRegistered());

			// the starting base of the config, then the walls that the client saves
			UserSerialization.load(Reply(rpc.User.read(uid)), UserSerialization.ELocation.Home);
			Dictionary<string, object> world = (Dictionary<string, object>)UserSerialization.GetWorldBlob(UserSerialization.ELocation.Home);
			Assert.Equal(new object[] { "MainHull", "hangar01", "extractor01", "dock01", "turret02_01" }, ((List<object>)world["t"]).ToArray());
			Assert.Equal("14,0,20,90", ((Dictionary<string, object>)((List<object>)world["o"])[1])["p"]);
			// sixty walls: above the size the client gzips its request at
			List<object> walls = new List<object>();
			for (int i = 0; i < 60; i++)
			{
				walls.Add("wall01," + i + ",4");
			}
			Assert.Equal(true, Reply(rpc.World.walls(walls, new List<object>())));
			Assert.Equal(true, Reply(rpc.User.update_from_inbox(new List<object>(), 1000, new[] { 400, 900, 40 }, 12, null, 3)));

			LogIn();
			Assert.Equal(uid, CYTATEC.instance.getUserId());
			UserSerialization.load(Reply(rpc.User.read(uid)), UserSerialization.ELocation.Home);
			world = (Dictionary<string, object>)UserSerialization.GetWorldBlob(UserSerialization.ELocation.Home);
			Assert.Equal(walls, (List<object>)world["w"]);
			Dictionary<string, object> player = (Dictionary<string, object>)UserSerialization.GetPlayerBlob(UserSerialization.ELocation.Home);
			Assert.Equal("400,900,40", string.Join(",", (List<object>)player["r"]));
			Assert.Equal("12", ((Dictionary<string, object>)player["tr"])["p"].ToString());
			Assert.Null(FatalHeader());
		}

		[Fact]
		public void PurchasesTakeTheirCostFromTheStoredResourcesAndAnswerWhatIsLeft()
		{
			LogIn();
			int uid = CYTATEC.instance.getUserId();
			// a bundle of walls for 50 credits, then the hangar (game id 2) upgraded for 900 credits
			Dictionary<string, object> bought = (Dictionary<string, object>)Reply(rpc.Inventory.buy("wall01", null, new[] { 500, 950, 50 }, 0, null, null));
			Assert.Equal("500,950,50", string.Join(",", (IEnumerable<object>)bought["r"]));
			Dictionary<string, object> upgraded = (Dictionary<string, object>)Reply(rpc.World.upgrade(2, false, 1000));
			Assert.Equal("500,50,50", string.Join(",", (IEnumerable<object>)upgraded["r"]));
			// the next command ship costs 2000 credits: refused as the caller reads a failure
			int failure = 0;
			rpc.Inventory.buy("MainHull02", null, null, -1, null, null).onFailure = code => failure = code;
			Assert.True(RunUntil(() => failure != 0, 200));
			Assert.Equal(rpc.Inventory.ERROR_FAILURE, failure);

			UserSerialization.load(Reply(rpc.User.read(uid)), UserSerialization.ELocation.Home);
			Dictionary<string, object> player = (Dictionary<string, object>)UserSerialization.GetPlayerBlob(UserSerialization.ELocation.Home);
			Dictionary<string, object> world = (Dictionary<string, object>)UserSerialization.GetWorldBlob(UserSerialization.ELocation.Home);
			Assert.Equal("500,50,50", string.Join(",", (List<object>)player["r"]));
			Assert.Equal("10", ((Dictionary<string, object>)player["i"])["wall01"].ToString());
			Dictionary<string, object> hangar = (Dictionary<string, object>)((List<object>)world["o"])[1];
			Assert.Equal("hangar02", ((List<object>)world["t"])[Convert.ToInt32(hangar["t"])]);
			Assert.Null(FatalHeader());
		}

		// The error code a refused call ends in.
		static int Failure(ResponsePromise promise)
		{
			int code = 0;
			promise.onFailure = c => code = c;
			RunUntil(() => code != 0, 600);
			return code;
		}

		// The player blob and the meta blob as the player's saved state holds them now.
		static Dictionary<string, object> Saved(string part)
		{
			Dictionary<string, object> user = (Dictionary<string, object>)Reply(rpc.User.read(CYTATEC.instance.getUserId()));
			return (Dictionary<string, object>)((Dictionary<string, object>)user["data"])[part];
		}

		[Fact]
		public void MetaMovesStoreTheSectorsStateAndThoseThatCostAreRefusedWithoutTheirPrice()
		{
			LogIn();
			long now = TimeUtils.getServerTime();
			Assert.Equal(true, Reply(rpc.Meta.win(65538, "etc," + now + ",300,-1", now, 300)));
			// the black market for battle points, which a new player has none of, then for its
			// 500 credits: it gives the smuggler's items
			Dictionary<string, object> unlock = new Dictionary<string, object> { { "id", 65541 }, { "state", "bmp" }, { "ts", now }, { "p", true } };
			Assert.Equal(rpc.Meta.ERROR_FAILURE, Failure(rpc.Meta.pending_unlock_black_market(unlock, null, 0)));
			unlock["p"] = false;
			Dictionary<string, object> unlocked = (Dictionary<string, object>)Reply(rpc.Meta.pending_unlock_black_market(unlock, null, 0));
			Assert.Equal("500,500,50", string.Join(",", (IEnumerable<object>)unlocked["r"]));
			// the mine's next level costs its current level's 500 credits: paid once, then refused
			Dictionary<string, object> upgrade = (Dictionary<string, object>)Reply(rpc.Meta.start_operation_upgrade(65540, now, null));
			Assert.Equal("500,0,50", string.Join(",", (IEnumerable<object>)upgrade["r"]));
			Assert.Equal(rpc.Meta.ERROR_FAILURE, Failure(rpc.Meta.start_operation_upgrade(65540, now, null)));

			Dictionary<string, object> sectors = (Dictionary<string, object>)Saved("meta")["s"];
			Assert.Equal("etc," + now + ",300,-1", sectors["65538"]);
			Assert.Equal("bmp", sectors["65541"]);
			Assert.Equal("ou," + now + ",600,-1", sectors["65540"]);
			Dictionary<string, object> player = Saved("player");
			Assert.Equal("500,0,50", string.Join(",", (List<object>)player["r"]));
			Assert.Equal("1", ((Dictionary<string, object>)player["i"])["shield01"].ToString());
			Assert.Null(FatalHeader());
		}

		[Fact]
		public void AnAllianceIsCreatedForItsPriceJoinedAndLeftAndEndsWithItsLastMember()
		{
			LogIn();
			int leader = CYTATEC.instance.getUserId();
			world.alliance.Alliance created = world.alliance.Alliance.load(Reply(rpc.Alliance.create("IRN", "Iron", "first")));
			Assert.Equal(world.alliance.AllianceRank.leader, created.getRankForMember(leader));
			Assert.Equal(leader, created.Info.OwnerId);
			Assert.Equal(221, Failure(rpc.Alliance.create("IRN", "Iron again", null)));

			// a second player finds it and joins it, then leaves it
			string password = PlayerPrefs.GetString(CYTATEC.PREF_PASSWORD);
			PlayerPrefs.DeleteKey(CYTATEC.PREF_USER_ID);
			LogIn();
			int member = CYTATEC.instance.getUserId();
			world.alliance.AllianceDirectory found = world.alliance.AllianceDirectory.load(Reply(rpc.Alliance.find("ir", "en_UN", 0, true)));
			Assert.Equal("Iron", Assert.Single(found.Values).Name);
			world.alliance.Alliance joined = world.alliance.Alliance.load(Reply(rpc.Alliance.join(created.Info.Id, member)));
			Assert.Equal(2, joined.Info.NumMembers);
			Assert.True(joined.isMember(member));
			Assert.Equal(created.Info.Id, Saved("player")["ally"]);
			Assert.Equal(true, Reply(rpc.Alliance.remove(created.Info.Id, member)));
			Assert.False(Saved("player").ContainsKey("ally"));

			// the leader leaves last: the alliance is gone, and a new one costs more than he holds
			PlayerPrefs.SetInt(CYTATEC.PREF_USER_ID, leader);
			PlayerPrefs.SetString(CYTATEC.PREF_PASSWORD, password);
			LogIn();
			Assert.Equal(true, Reply(rpc.Alliance.remove(created.Info.Id, leader)));
			Assert.Equal(rpc.Alliance.ERROR_ALLIANCE_FAILURE, Failure(rpc.Alliance.read(created.Info.Id)));
			Assert.Equal(rpc.Alliance.ERROR_ALLIANCE_FAILURE, Failure(rpc.Alliance.create("IRN", "Iron", "second")));
			Assert.Null(FatalHeader());
		}

		[Fact]
		public void AMechUpgradeIsRefusedWithoutItsTierPointsAndEndedEarlyForInfluence()
		{
			LogIn();
			long now = TimeUtils.getServerTime();
			Assert.Equal("500,500,50", string.Join(",", (IEnumerable<object>)((Dictionary<string, object>)Reply(rpc.Mechs.buy("mech01_01", false, null)))["r"]));
			// the next template asks 200 tier points, and its 1500 credits are waived for them
			Assert.Equal(rpc.Mechs.ERROR_FAILURE, Failure(rpc.Mechs.startUpgrade("1", null, -1, now, null)));
			Assert.Equal(true, Reply(rpc.User.update_from_inbox(new List<object>(), now, new[] { 500, 2000, 500 }, 300, null, 0)));
			Dictionary<string, object> started = (Dictionary<string, object>)Reply(rpc.Mechs.startUpgrade("1", null, -1, now, null));
			Assert.Equal("500,2000,500", string.Join(",", (IEnumerable<object>)started["r"]));
			Assert.Equal("100", started["p"].ToString());
			Dictionary<string, object> ended = (Dictionary<string, object>)Reply(rpc.Mechs.completeUpgrade("1", null, now, true));

			Dictionary<string, object> player = Saved("player");
			Assert.Equal(string.Join(",", (IEnumerable<object>)ended["r"]), string.Join(",", (List<object>)player["r"]));
			Assert.InRange(Convert.ToInt32(((List<object>)player["r"])[2]), 1, 499);
			Dictionary<string, object> mech = (Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)player["md"])["m"])["1"];
			Assert.Equal("mech01_02", mech["t"]);
			Assert.Equal(true, mech["up"]);
			Assert.False(mech.ContainsKey("ut"));
			Assert.Null(FatalHeader());
		}

		[Fact]
		public void ACallAnsweredWithAnErrorIsNotCountedSoTheCallsAfterItKeepInSequence()
		{
			LogIn();
			// the client retries the unknown user's read (five times) before its onFailure, and the
			// save queued behind it goes in the same batches
			int failure = 0;
			object saved = null;
			rpc.User.read(99999).onFailure = code => failure = code;
			rpc.World.walls(new List<object>(), new List<object>()).onSuccess = data => saved = data;
			Assert.True(RunUntil(() => failure != 0 && saved != null, 600));
			Assert.Equal(209, failure);
			Assert.Equal(true, saved);
			Assert.Equal("600", ((Dictionary<string, object>)Reply(net.rpc.Session.refresh()))["ttl"].ToString());
			Assert.Null(FatalHeader());
		}

		[Fact]
		public void TheClientRefusesAReplyWithAWrongSignature()
		{
			LogIn();
			// between the client and the stand-in, a server that spoils the replies' signatures
			using (System.Net.Http.HttpClient forward = new System.Net.Http.HttpClient())
			using (LocalServer spoiler = new LocalServer(context =>
			{
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, m_server.Url);
				request.Content = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(new StreamReader(context.Request.InputStream).ReadToEnd()));
				request.Headers.Add("X-CYTATEC", context.Request.Headers["X-CYTATEC"]);
				HttpResponseMessage response = forward.Send(request);
				context.Response.AddHeader("X-CYTATEC", "0" + string.Join("", response.Headers.GetValues("X-CYTATEC")).Substring(1));
				LocalServer.Reply(context, response.Content.ReadAsByteArrayAsync().Result);
			}))
			{
				Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(spoiler.Url));
				Assert.Null(Reply(rpc.User.read(CYTATEC.instance.getUserId())));
			}
			Assert.Equal(Localizer.lookup("internal", "fatal_clientDisabledHeader"), FatalHeader());
		}

		[Fact]
		public void AnActionOnASessionTheServerDoesNotKnowEndsInTheInvalidSessionFatal()
		{
			LogIn();
			// the stand-in starts again on the same port and players: it knows the player, not the session
			int port = new Uri(m_server.Url).Port;
			m_server.Dispose();
			m_server = GameServer.Server.Start(UnityEngine.Resources.Folder, Path.Combine(m_dataDir, "players"), port);
			Assert.Null(Reply(rpc.User.read(CYTATEC.instance.getUserId())));
			Assert.Equal(Localizer.lookup("internal", "fatal_invalidSessionHeader"), FatalHeader());
		}
	}
}
