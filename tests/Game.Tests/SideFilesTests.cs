/*
 * Checks three side systems: tutorial steps that finish on combat events or elapsed time, a chat
 * block list that lifts blocks after a day, and downloads of profile images and asset bundles. The
 * combat test uses a fresh CombatDispatcher.instance. The block test seeds PlayerPrefs and the
 * roster before the manager runs. The download tests count requests on a local server to tell
 * network loads from cache hits, and they restore the URL map afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using daltezo.chat;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TutorialStepTests : EngineTest
	{
		[Fact]
		public void CombatStepsFinishOnTheirOwnEventAfterInitOnly()
		{
			// A fresh dispatcher, so no handler left by an earlier test is on its events.
			combat.CombatDispatcher.instance = new combat.CombatDispatcher();
			tutorial.Action start = new tutorial.WaitForCombatStart(new Dictionary<string, object>());
			tutorial.Action end = new tutorial.WaitForCombatEnd(new Dictionary<string, object>());
			// Both steps are set up before any event fires, and the start step is not finished
			// yet.
			start.init();
			end.init();
			Assert.False(start.update(0.1f));

			combat.CombatDispatcher.instance.OnCombatStart();
			Assert.True(start.update(0.1f));
			// The start event alone does not finish the end step.
			Assert.False(end.update(0.1f));

			combat.CombatDispatcher.instance.OnCombatComplete();
			Assert.True(end.update(0.1f));

			// After deinit the dispatcher's events are null again, so both steps have let go of
			// them.
			start.deinit();
			end.deinit();
			Assert.Null(combat.CombatDispatcher.instance.OnCombatStart);
			Assert.Null(combat.CombatDispatcher.instance.OnCombatComplete);
		}

		[Fact]
		public void WaitFinishesOnceItsSecondsHaveElapsed()
		{
			// Time adds up across updates: 0.3 is below the 0.5 seconds, and 0.6 reaches them.
			tutorial.Action wait = new tutorial.Wait(new Dictionary<string, object> { { "Seconds", 0.5 } });
			wait.init();
			Assert.False(wait.update(0.3f));
			Assert.True(wait.update(0.3f));
		}
	}

	public class ChatBlockListTests : EngineTest
	{
		static BuddyEntry Buddy(string jid, bool blocked)
		{
			BuddyEntry buddy = new BuddyEntry { Jid = jid, Name = jid };
			if (blocked)
			{
				buddy.Groups.Add("blocked");
			}
			return buddy;
		}

		[Fact]
		public void BlocksAreLiftedOneDayAfterTheyWereFirstSeen()
		{
			ChatController.Instance = new ChatController();
			long now = utils.TimeUtils.getServerTime();
			// old is stamped 86401 seconds ago, one second past a day; stale is stamped now, but
			// the roster no longer blocks it; new has no entry yet.
			PlayerPrefs.SetString("blockedbuddies", "[{\"jid\":\"old\",\"ts\":" + (now - 86401) + "},{\"jid\":\"stale\",\"ts\":" + now + "}]");
			BuddyList roster = ChatController.Instance.GetBuddyManager().GetBuddyList();
			roster.UpdateBuddies(new List<BuddyEntry> { Buddy("old", true), Buddy("new", true), Buddy("stale", false) });

			ChatSystem.BlockedBuddiesManager manager = new ChatSystem.BlockedBuddiesManager();
			manager.CheckBlockedBuddies();

			// Blocked over a day ago: unmuted and forgotten. Blocked now: stamped and kept. Unblocked
			// elsewhere: its entry is dropped.
			Dictionary<string, BuddyEntry> byJid = new Dictionary<string, BuddyEntry>();
			foreach (BuddyEntry buddy in roster)
			{
				byJid[buddy.Jid] = buddy;
			}
			Assert.False(byJid["old"].Blocked);
			Assert.True(byJid["new"].Blocked);
			// A second manager reads the stored list again, so these checks see what the first one
			// kept.
			ChatSystem.BlockedBuddiesManager reloaded = new ChatSystem.BlockedBuddiesManager();
			Assert.False(reloaded.HasEntry("old"));
			Assert.True(reloaded.HasEntry("new"));
			Assert.False(reloaded.HasEntry("stale"));
		}
	}

	public class DownloadTests : EngineTest
	{
		[Fact]
		public void ProfileImagesAreDownloadedOnceThenReadFromTheCache()
		{
			// The PNG of a 3 by 2 texture is the reply to every request.
			byte[] png = new Texture2D(3, 2).EncodeToPNG();
			using (LocalServer server = new LocalServer(c => LocalServer.Reply(c, png)))
			{
				// A new path on each run, so nothing cached by an earlier run can answer the first
				// load.
				string imageUrl = server.Url + "avatar/" + Guid.NewGuid().ToString("N");
				List<Texture2D> images = new List<Texture2D>();
				Platform.GoogleImageDownloader.Load("uid", imageUrl, (uid, image) => images.Add(image));
				// The first load goes to the network. The second load gets only 10 rounds and must
				// arrive without another request.
				Assert.True(RunUntil(() => images.Count == 1, 400));
				Platform.GoogleImageDownloader.Load("uid", imageUrl, (uid, image) => images.Add(image));
				Assert.True(RunUntil(() => images.Count == 2, 10));
				Assert.Single(server.Requests);
				// The cached image keeps the 3 by 2 size.
				Assert.Equal(3, images[1].width);
				Assert.Equal(2, images[1].height);
			}
		}

		[Fact]
		public void BundleObjectsArriveAfterOneDownloadAndTransientBundlesAreFetchedAgain()
		{
			LocalServer server = new LocalServer(c => LocalServer.Reply(c, new byte[] { 1, 2, 3 }));
			string previousMap = Environment.GetEnvironmentVariable("GAME_URL_MAP");
			Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://assets-cdn.example/=" + server.Url);
			try
			{
				// Bundle names map to versions that show up in the requested paths: fx at 3
				// becomes fx.3.unity3d.
				utils.ConfigManager.Assets = new Dictionary<string, object> { { "fx", 3 }, { "ftue", 7 } };
				// No bundle loaded yet: a start run by an earlier test has loaded the config's bundles.
				assets.AssetBundles.Instance = (assets.AssetBundles)Activator.CreateInstance(typeof(assets.AssetBundles), true);
				List<UnityEngine.Object> loaded = new List<UnityEngine.Object>();
				ResourceLoader.OnAssetLoaded<Material> onMaterial = (asset, userData) => loaded.Add(asset);
				ResourceLoader.OnAssetLoaded<GameObject> onPrefab = (asset, userData) => loaded.Add(asset);

				ResourceLoader.Load<Material>("fx:materials/DashLineFX", onMaterial, null);
				ResourceLoader.Load<GameObject>("fx:prefabs/Blink", onPrefab, null);
				Assert.True(RunUntil(() => loaded.Count == 2, 400));
				Assert.Equal("DashLineFX", loaded[0].name);
				Assert.IsType<GameObject>(loaded[1]);
				// Two objects from one bundle cost a single request.
				Assert.Equal(new[] { "/macro/assets/android/fx.3.unity3d" }, server.Paths);

				ResourceLoader.Load<GameObject>("ftue:Hologram", onPrefab, null);
				Assert.True(RunUntil(() => loaded.Count == 3, 400));
				// A second load of the same ftue object makes another request, so three paths in
				// all.
				ResourceLoader.Load<GameObject>("ftue:Hologram", onPrefab, null);
				Assert.True(RunUntil(() => loaded.Count == 4, 400));
				Assert.Equal(3, server.Paths.Count);
				Assert.Equal("/macro/assets/android/ftue.7.unity3d", server.Paths[2]);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_URL_MAP", previousMap);
				server.Dispose();
			}
		}
	}
}
