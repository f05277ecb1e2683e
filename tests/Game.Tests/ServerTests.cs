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
	public class ServerTests : ConfigTest, IDisposable
	{
		GameServer.Server m_server;
		Dictionary<string, object> m_session;

		public ServerTests()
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

		static object Reply(ResponsePromise promise)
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
			Assert.Equal(new object[] { "commandShip01", "hangar01", "extractor01", "dock01", "turret02_01" }, ((List<object>)world["t"]).ToArray());
			Assert.Equal("14,0,20,90", ((Dictionary<string, object>)((List<object>)world["o"])[1])["p"]);
			// sixty walls: above the size the client gzips its request at
			List<object> walls = new List<object>();
			for (int i = 0; i < 60; i++)
			{
				walls.Add("wall01," + i + ",4");
			}
			Assert.Equal(true, Reply(rpc.World.walls(walls, new List<object>())));
			Assert.Equal(true, Reply(rpc.User.update_from_inbox(null, 1000, new[] { 400, 900, 40 }, 12, null, 3)));

			LogIn();
			Assert.Equal(uid, CYTATEC.instance.getUserId());
			UserSerialization.load(Reply(rpc.User.read(uid)), UserSerialization.ELocation.Home);
			world = (Dictionary<string, object>)UserSerialization.GetWorldBlob(UserSerialization.ELocation.Home);
			Assert.Equal(walls, (List<object>)world["w"]);
			Dictionary<string, object> player = (Dictionary<string, object>)UserSerialization.GetPlayerBlob(UserSerialization.ELocation.Home);
			Assert.Equal("400,900,40", string.Join(",", (List<object>)player["r"]));
			Assert.Equal("12", player["p"].ToString());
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
			rpc.Inventory.buy("commandShip02", null, null, -1, null, null).onFailure = code => failure = code;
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

		[Fact]
		public void ACallAnsweredWithAnErrorIsNotCountedSoTheCallsAfterItKeepInSequence()
		{
			LogIn();
			// the client retries the unknown user's read (five times) before its onFailure, and the
			// save queued behind it goes in the same batches
			int failure = 0;
			object saved = null;
			rpc.User.read(999).onFailure = code => failure = code;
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
