using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using settings;
using utils;
using Xunit;

namespace Game.Tests
{
	// Each test runs in a data folder of its own, with the config address pointed at a server on 127.0.0.1.
	public abstract class ConfigTest : EngineTest, IDisposable
	{
		/// <summary>
		/// A new GUID in "N" form (32 hex digits, no hyphens) per instance, so no test sees another
		/// test's cached config or saved entries; Dispose deletes it recursively.
		/// </summary>
		protected readonly string m_dataDir = Path.Combine(Path.GetTempPath(), "game-config-test-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Field initializers run before the constructor body, so these capture the values from
		/// before this test overwrites them. Dispose writes them back, and a null value removes the
		/// variable.
		/// </summary>
		readonly string m_previousDataDir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
		readonly string m_previousUrlMap = Environment.GetEnvironmentVariable("GAME_URL_MAP");
		/// <summary>
		/// Set only by the callbacks hooked in the constructor. A test that calls Loaded twice must
		/// clear the flag first: a flag left true ends the next wait at once and would report the
		/// old result.
		/// </summary>
		protected bool m_ready;
		protected bool m_failed;

		protected ConfigTest()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_dataDir);
			// ConfigManager is static, so its state and callbacks are shared by every test in the
			// process. It is reset here and again in Dispose so that one test's loaded or failed
			// config does not carry into the next.
			ConfigManager.destroy();
			ConfigManager.OnConfigReady = () => m_ready = true;
			ConfigManager.OnConfigFailure = () => m_failed = true;
		}

		/// <summary>
		/// Hides EngineTest's Dispose. Because this class lists IDisposable again, disposing it
		/// through the interface reaches this method, which calls the base last, after the folder
		/// is removed.
		/// </summary>
		public new void Dispose()
		{
			ConfigManager.destroy();
			ConfigManager.OnConfigReady = null;
			ConfigManager.OnConfigFailure = null;
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_previousDataDir);
			Environment.SetEnvironmentVariable("GAME_URL_MAP", m_previousUrlMap);
			if (Directory.Exists(m_dataDir))
			{
				Directory.Delete(m_dataDir, true);
			}
			base.Dispose();
		}

		// The boot batch up to InitTemplates (added in the reverse of their order), its config and strings
		// from the server stand-in.
		protected void InitTemplatesFromTheServer()
		{
			// The players folder sits inside m_dataDir, so Dispose removes it with everything
			// else.
			using (GameServer.Server server = GameServer.Server.Start(UnityEngine.Resources.Folder, Path.Combine(m_dataDir, "players"), 0))
			{
				Environment.SetEnvironmentVariable("GAME_URL_MAP", HostProgram.UrlMap(server.Url));
				bool done = false;
				Batch batch = new Batch("init");
				// The argument passed to onComplete is ignored; only completion matters here.
				batch.onComplete = ms => done = true;
				batch.AddJob(new InitTemplates());
				batch.AddJob(new InitConfig());
				batch.AddJob(new InitLocalizer());
				batch.AddJob(new InitManifest());
				batch.AddJob(new InitEnvironments());
				batch.AddJob(new InitProcessManager());
				batch.AddJob(new InitVerifyNetworkReachability());
				batch.Start();
				// The wait stays inside the using block, so the server is still running while the
				// jobs fetch from it.
				Assert.True(RunUntil(() => done, 400));
			}
		}

		// A config server whose replies the tests choose and count: GET /macro/config.*.json.gz answers the
		// given body gzipped (Resources/Configuration/config.json by default).
		protected sealed class ConfigServer : IDisposable
		{
			readonly LocalServer m_server;

			public ConfigServer(string body = null)
			{
				// A null body falls back to the config.json copied next to the test binaries. It
				// is gzipped once here, and the same bytes are returned for every matching
				// request.
				byte[] zipped = LocalServer.Gzip(Encoding.UTF8.GetBytes(body ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration", "config.json"))));
				m_server = new LocalServer(c =>
				{
					string path = c.Request.Url.AbsolutePath;
					// Only a path such as "/macro/config.x.json.gz" gets the body with status 200;
					// every other path gets an empty 404.
					bool config = path.StartsWith("/macro/config.") && path.EndsWith(".json.gz");
					LocalServer.Reply(c, config ? zipped : new byte[0], config ? 200 : 404);
				});
				Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://config.example/=" + m_server.Url);
			}

			public int Requests
			{
				// Counts every recorded request under "/macro/config.", including ones answered
				// with 404, so a retry after a failure is counted too.
				get { return m_server.Paths.FindAll(p => p.StartsWith("/macro/config.")).Count; }
			}

			public void Dispose()
			{
				m_server.Dispose();
			}
		}

		/// <summary>
		/// Returns true only when the ready flag was set. A failure, or RunUntil giving up with
		/// neither flag set, both give false.
		/// </summary>
		protected bool Loaded()
		{
			ConfigManager.init();
			return RunUntil(() => m_ready || m_failed, 400) && m_ready;
		}
	}

	public class ConfigManagerTests : ConfigTest
	{
		[Fact]
		public void LoadsTheConfigFromTheServerAndTheSettingsReadIt()
		{
			using (GameServer.Server server = GameServer.Server.Start(UnityEngine.Resources.Folder, Path.Combine(m_dataDir, "players"), 0))
			{
				Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://config.example/=" + server.Url);
				Assert.True(Loaded());
				Dictionary<string, object> config = ConfigManager.config;
				// Assert.Equal compares as object here, so the entry must be a boxed long; a boxed
				// int 12 would not be equal.
				Assert.Equal(12L, ConfigManager.Assets["ftue"]);

				// Every settings class reads its own part of the one dictionary that ConfigManager
				// parsed.
				ArmorTemplate.Init(config);
				BundleTemplate.Init(config);
				LoadoutTemplate.Init(config);
				MetaMapScripts.Init(config);
				ProjectileTemplate.Init(config);
				Regions.Init(config);
				Rewards.Init(config);
				SoundTemplate.Init(config);
				SpawnWavesSettings.Init(config);
				StaticCacheSettings.Init(config);
				AllianceFlag.Init(config);

				Assert.Equal(1.5f, ArmorTemplate.getDamageMultiplier("light", "laser01"));
				Assert.Equal(0.75f, ArmorTemplate.getDamageMultiplier("heavy", "drone01"));
				Assert.Equal(new UnityEngine.Vector3(2, 0, 0), BundleTemplate.getTemplate("starter").RigPositions[1]);
				Assert.Equal(new[] { "LaserBarrel" }, LoadoutTemplate.Templates[1].Hide);
				Assert.IsType<metaMap.MetaMapScript>(MetaMapScripts.createScript(new Dictionary<string, object> { { "sc", "plain" } }));
				Assert.Equal(40f, ProjectileTemplate.Templates["laserTracer"].Speed);
				Assert.Equal("Europe", Regions.getContinent("Germany"));
				Assert.Equal(-5 * 3600, Regions.TimeOffsets["NorthAmerica"]);
				Assert.Equal(new[] { 150, 75, 8 }, Rewards.Templates[Rewards.ThreatWin].Reply);
				Assert.Equal(new[] { "Audio/Ambience/base" }, SoundTemplate.Templates["ambience"].TemplateList);
				Assert.Equal(int.MaxValue, SpawnWavesSettings.Templates["guards"].MaxSize);
				Assert.True(StaticCacheSettings.IsPersitentAsset("Prefabs/CommandShip"));
				// The config must give exactly one colour for each flag layer.
				Assert.Equal(AllianceFlag.Layers.Count, AllianceFlag.Colors.Count);
			}
		}

		[Fact]
		public void UsesItsCachedCopyUntilTheDiskCacheIsPurged()
		{
			using (ConfigServer server = new ConfigServer())
			{
				Assert.True(Loaded());
				m_ready = false;
				// The second load must be served without a new download, so the request count
				// stays at 1.
				Assert.True(Loaded());
				Assert.Equal(1, server.Requests);

				// Purging the disk cache forces the third load to download again, which brings the
				// count to 2.
				Platform.DiskSpaceManager.CleanCache();
				m_ready = false;
				Assert.True(Loaded());
				Assert.Equal(2, server.Requests);
			}
		}

		[Fact]
		public void AConfigThatDoesNotParseFailsAndIsNotCached()
		{
			using (ConfigServer server = new ConfigServer("<html>maintenance</html>"))
			{
				// Output is captured so the parse error message can be checked.
				string log = CaptureOutput(() => Assert.False(Loaded()));
				Assert.True(m_failed);
				Assert.Null(ConfigManager.config);
				Assert.Contains("config was not successfully parsed", log);

				m_failed = false;
				CaptureOutput(() => Assert.False(Loaded()));
				// A second request proves the unparsable reply was not cached and reused.
				Assert.Equal(2, server.Requests);
			}
		}

		[Fact]
		public void AFailedDownloadCallsOnConfigFailure()
		{
			// A loopback address on port 9, where the test expects no server to answer, so the
			// download fails.
			Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://config.example/=http://127.0.0.1:9/");
			string log = CaptureOutput(() => Assert.False(Loaded()));
			Assert.True(m_failed);
			// The failure message names the mapped public address, not the local target it was
			// routed to.
			Assert.Contains("[ConfigManager] failed to load https://config.example/macro/config.", log);
		}
	}

	public class SettingsRulesTests : ConfigTest
	{
		[Fact]
		public void TheDeviceRegionComesFromTheLocaleAndFallsBackToTheUnitedStates()
		{
			// Each country entry is a region name followed by codes. Under de-DE, "de" matches
			// "Germany,de". Neither ja-JP nor the invariant culture matches an entry, so both fall
			// back to UnitedStates.
			Dictionary<string, object> config = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
				"{\"regions\":{\"Europe\":{\"countries\":[\"Germany,de\",\"UnitedKingdom,gb,uk\"]},\"NorthAmerica\":{\"countries\":[\"UnitedStates,us\"]}}}");
			Regions.Init(config);
			// CurrentCulture belongs to the running thread, so it is restored in finally;
			// otherwise later tests on the same thread would run under ja-JP or invariant.
			CultureInfo previous = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal("Germany", Regions.getDeviceRegion());
				CultureInfo.CurrentCulture = new CultureInfo("ja-JP");
				Assert.Equal("UnitedStates", Regions.getDeviceRegion());
				CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
				Assert.Equal("UnitedStates", Regions.getDeviceRegion());
			}
			finally
			{
				CultureInfo.CurrentCulture = previous;
			}
		}

		[Fact]
		public void MissingSoundAndWaveFieldsTakeTheirDefaults()
		{
			// Sound "a" omits Max and Volume and gets 3 and 1. Sound "b" sets Max to 0 and keeps
			// it, so an explicit zero is not treated as missing. Wave "w" gives only Unit, so
			// every other field takes its default.
			Dictionary<string, object> config = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
				"{\"sounds\":{\"a\":{\"Templates\":\"x\"},\"b\":{\"Max\":0,\"Volume\":0.25}},\"spawnWaves\":{\"w\":{\"Unit\":\"u\"}}}");
			SoundTemplate.Init(config);
			SpawnWavesSettings.Init(config);

			Assert.Equal(3, SoundTemplate.Templates["a"].Max);
			Assert.Equal(1f, SoundTemplate.Templates["a"].Volume);
			Assert.Equal(0, SoundTemplate.Templates["b"].Max);
			Assert.Equal(0.25f, SoundTemplate.Templates["b"].Volume);
			SpawnWavesSettings wave = SpawnWavesSettings.Templates["w"];
			Assert.Equal(int.MaxValue, wave.MaxWaves);
			Assert.Equal(4f, wave.PostDelay);
			Assert.True(wave.WaitForDead);
		}
	}

	public class SerializerManagerTests : ConfigTest
	{
		[Serializable]
		public class Entry : ISerializer
		{
			public string Key { get; set; }
			public int Value;
		}

		[Fact]
		public void WritesItsCacheToDiskAndReadsItBack()
		{
			// perKey is never saved explicitly, yet a new manager still finds "a". single is saved
			// with Save(null, null) before a new manager reads back both "b" and "c".
			SerializerManager<Entry> perKey = new SerializerManager<Entry>("Entries", false);
			perKey.AddToCache("a", new Entry { Key = "a", Value = 7 });
			SerializerManager<Entry> single = new SerializerManager<Entry>("AllEntries", true);
			single.AddToCache("b", new Entry { Key = "b", Value = 8 });
			single.AddToCache("c", new Entry { Key = "c", Value = 9 });
			single.Save(null, null);

			SerializerManager<Entry> perKeyAgain = new SerializerManager<Entry>("Entries", false);
			SerializerManager<Entry> singleAgain = new SerializerManager<Entry>("AllEntries", true);
			Assert.True(perKeyAgain.ContainsKey("a"));
			Assert.Equal(7, perKeyAgain.Get("a").Value);
			Assert.True(singleAgain.ContainsKey("c"));
			Assert.Equal(8, singleAgain.Get("b").Value);
			Assert.False(perKeyAgain.ContainsKey("z"));

			perKeyAgain.CleanCache();
			// After CleanCache, a fresh manager with the same name no longer finds "a".
			Assert.False(new SerializerManager<Entry>("Entries", false).ContainsKey("a"));
		}
	}
}
