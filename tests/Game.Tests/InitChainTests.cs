using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;
using utils;
using Xunit;

namespace Game.Tests
{
	public class InitChainTests : EngineTest
	{
		// The server stand-in on a free port, with GAME_URL_MAP pointed at it for the test and restored after.
		sealed class ServerScope : IDisposable
		{
			/// <summary>
			/// Read when the scope is made, so Dispose can put back the earlier value; if that was
			/// null, setting it again removes the variable.
			/// </summary>
			readonly string m_previousMap = Environment.GetEnvironmentVariable("GAME_URL_MAP");
			/// <summary>
			/// A new temp folder per scope, named with a GUID, so runs never share player files.
			/// </summary>
			readonly string m_players = Path.Combine(Path.GetTempPath(), "game-tests-players-" + Guid.NewGuid().ToString("N"));
			public readonly GameServer.Server Server;

			public ServerScope()
			{
				Server = GameServer.Server.Start(UnityEngine.Resources.Folder, m_players, 0);
				Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(Server.Url));
			}

			public void Dispose()
			{
				Server.Dispose();
				Environment.SetEnvironmentVariable("GAME_URL_MAP", m_previousMap);
				// Deleted with its contents, after the server that writes to it has been disposed.
				Directory.Delete(m_players, true);
			}
		}

		/// <summary>
		/// Returns the batch unstarted: the caller calls Start and steps frames, and onComplete
		/// receives the batch's millisecond figure.
		/// </summary>
		static Batch InitBatch(Action<long> onComplete)
		{
			// Added in the reverse of their order: the batch starts each once its dependencies are done.
			Batch batch = new Batch("init");
			batch.onComplete = ms => onComplete(ms);
			batch.AddJob(new InitLocalizer());
			batch.AddJob(new InitManifest());
			batch.AddJob(new InitEnvironments());
			batch.AddJob(new InitProcessManager());
			batch.AddJob(new InitVerifyNetworkReachability());
			return batch;
		}

		static string FatalText(string label)
		{
			// Null while no Fatal object exists, which tests read as "not shown yet"; once it
			// exists, a missing label would throw.
			GameObject go = GameObject.Find("Fatal");
			return go == null ? null : go.transform.Find(label).GetComponent<UILabel>().text;
		}

		[Fact]
		public void InitBatchLoadsTheManifestThenTheStringsFromTheServerAndCompletes()
		{
			List<string> log = new List<string>();
			// Logs whether the ProcessManager instance already exists when the manifest arrives;
			// the expected True shows it was set up first.
			ManifestManager.Callback manifest = () => log.Add("manifest, scheduler " + (ProcessManager.instance != null));
			// Logs the manifest revision when the strings arrive, which shows the strings loaded
			// after the manifest.
			Localizer.Callback strings = () => log.Add("strings, revision " + ManifestManager.revision);
			ManifestManager.OnManifestReady += manifest;
			Localizer.OnComplete += strings;
			try
			{
				using (new ServerScope())
				{
					bool done = false;
					InitBatch(ms => done = true).Start();
					Assert.True(RunUntil(() => done, 400));
				}
			}
			finally
			{
				ManifestManager.OnManifestReady -= manifest;
				Localizer.OnComplete -= strings;
			}
			// Exact order and count: one manifest, then one strings load, with revision 1 from the
			// server.
			Assert.Equal(new[] { "manifest, scheduler True", "strings, revision 1" }, log);
			// A real string from the server's resources proves the strings were loaded.
			Assert.Equal("Vice Leader", Localizer.lookup("ui", "alliancemember_rank_vice_leader"));
			Assert.Null(GameObject.Find("Fatal"));
		}

		[Fact]
		public void ManifestRetriesTwiceThenShowsTheFatalWhenTheServerIsUnreachable()
		{
			int failures = 0;
			ManifestManager.Callback failed = () => failures++;
			ManifestManager.OnManifestFailure += failed;
			bool done = false;
			string log;
			try
			{
				using (ServerScope scope = new ServerScope())
				{
					// Stopping the server at once leaves GAME_URL_MAP pointing at a closed
					// address.
					scope.Server.Dispose();
					// After the header appears, 20 more frames run so any extra retry or a late
					// completion would show in the counts; output is captured for the stats line.
					log = CaptureOutput(() => { InitBatch(ms => done = true).Start(); RunUntil(() => FatalText("Label Header") != null, 400); EngineHost.RunFrames(20); });
				}
			}
			finally
			{
				ManifestManager.OnManifestFailure -= failed;
			}
			// Three failures mean the first try plus two retries, then the fatal screen and no
			// more attempts.
			Assert.Equal(3, failures);
			Assert.False(done);
			Assert.Equal("No connection", FatalText("Label Header"));
			Assert.Contains("[Stats] init_failed.InitManifest +1", log);
		}

		[Fact]
		public void LocalizerRetriesTwiceThenShowsTheFatalWhenTheServerGoesAfterTheManifest()
		{
			int failures = 0;
			Localizer.Callback failed = () => failures++;
			Localizer.OnFailure += failed;
			bool done = false;
			string log;
			// Not in a using block: the hook below disposes only the server, and the whole scope
			// is disposed in finally.
			ServerScope scope = new ServerScope();
			// The server goes away as soon as the manifest is ready, so only the strings' requests
			// fail.
			ManifestManager.Callback stop = () => scope.Server.Dispose();
			ManifestManager.OnManifestReady += stop;
			try
			{
				log = CaptureOutput(() => { InitBatch(ms => done = true).Start(); RunUntil(() => FatalText("Label Body") != null, 400); EngineHost.RunFrames(20); });
			}
			finally
			{
				ManifestManager.OnManifestReady -= stop;
				Localizer.OnFailure -= failed;
				scope.Dispose();
			}
			Assert.Equal(3, failures);
			Assert.False(done);
			Assert.StartsWith("The game cannot reach its server.", FatalText("Label Body"));
			Assert.Contains("[Stats] init_failed.InitLocalizer +1", log);
		}

		[Fact]
		public void LookupMakesSubstitutionsAndGivesAMissingKeyBack()
		{
			using (new ServerScope())
			{
				bool loaded = false;
				Localizer.Callback ready = () => loaded = true;
				Localizer.OnComplete += ready;
				// Localizer.init alone, without the batch, loads the strings.
				Localizer.init();
				Assert.True(RunUntil(() => loaded, 200));
				Localizer.OnComplete -= ready;
			}
			Dictionary<string, string> subs = new Dictionary<string, string> { { "value1", "120" }, { "value2", "20" } };
			// value1 and value2 fill the entry's placeholders to give "120 (+20)"; one "ui:key"
			// string is looked up the same way as the table and key given apart.
			Assert.Equal("120 (+20)", Localizer.lookup("ui", "genericModifiedValueAddition", subs));
			Assert.Equal("120 (+20)", Localizer.lookup("ui:genericModifiedValueAddition", subs));
			// A missing key comes back without its table; given as one string, the whole
			// "ui:no_such_key" comes back.
			Assert.Equal("no_such_key", Localizer.lookup("ui", "no_such_key"));
			Assert.Equal("ui:no_such_key", Localizer.lookup("ui:no_such_key", null));
			// The server is disposed by now, so these lookups use only what was loaded earlier.
			Assert.Equal("Loading manifest", Localizer.lookup("internal", "initManifest"));
		}

		[Fact]
		public void ProcessManagerCallbacksFireInTheFrameLoopAfterTheirDelay()
		{
			bool ready = false;
			// Init reports readiness through its callback, expected within five frames.
			ProcessManager.Init(data => ready = true);
			Assert.True(RunUntil(() => ready, 5));
			float start = Time.time;
			List<string> fired = new List<string>();
			// The longer delay is added first, showing that callbacks fire by due time and not by
			// the order they were added.
			ProcessManager.instance.addCallback(0.5f, data => fired.Add((string)data), "late");
			ProcessManager.instance.addCallback(0.2f, data => fired.Add((string)data), "early");
			// Three frames in, neither callback has fired, so nothing runs inside addCallback or
			// before its delay.
			EngineHost.RunFrames(3);
			Assert.Empty(fired);
			Assert.True(RunUntil(() => fired.Count == 2, 20));
			Assert.Equal(new[] { "early", "late" }, fired);
			// Both fired no sooner than 0.5 s of game time after start, with a small allowance for
			// float rounding.
			Assert.True(Time.time - start >= 0.5f - 0.001f);
		}
	}
}
