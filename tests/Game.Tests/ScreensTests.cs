/*
 * Drives two game screens through NGUI clicks and engine frames, against prefabs shaped by hand
 * and a local HTTP server. The search test loads a scene, shapes the search template, points the
 * game's URL map at the local server, and then checks two cases: short text is refused on the
 * client, and longer text reaches the server. The environment variable and net.CYTATEC are put
 * back in finally, so later tests start from the earlier state. The info-window test builds the
 * window's children by path, attaches a controller subclass that counts its handler calls, and
 * clicks each twin button.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using utils;
using world.ui;
using Xunit;

namespace Game.Tests
{
	// The alliance pages, on prefabs shaped as Unity holds them.
	public class AllianceSearchTests : EngineTest
	{
		// The search page: its input, button and message, and a scroll view whose table holds two rows.
		static void ShapeSearchPrefab()
		{
			GameObject prefab = TemplateCache.getTemplate("UI/Game/Alliance Search");
			prefab.transform.Find("Label Invalid").GetComponent<UILabel>();
			prefab.transform.Find("Input Search").GetComponent<UIInput>();
			prefab.transform.Find("Button Search").GetComponent<UIButton>();
			prefab.transform.Find("Scroll View").GetComponent<UIScrollView>();
			// The table's path is resolved once and both rows are found through it, giving the two
			// children that the test later reads by index 0 and 1.
			Transform table = prefab.transform.Find("Scroll View/Table");
			table.GetComponent<sw_UIWrapContent>();
			table.Find("Row 1");
			table.Find("Row 2");
		}

		// Runs frames, a few milliseconds of real time apart, until the condition holds: the server
		// answers on its own thread.
		static bool RunWhileWaiting(Func<bool> condition)
		{
			// Gives up after 500 tries, roughly five seconds of sleep plus frame time, then checks
			// the condition once more so a success on the last frame still counts.
			for (int i = 0; i < 500 && !condition(); i++)
			{
				EngineHost.RunFrame();
				System.Threading.Thread.Sleep(10);
			}
			return condition();
		}

		[Fact]
		public void ATextOfFewerThanThreeLettersIsNotSearchedForAndALongerOneIsAskedOfTheServer()
		{
			// Kept so that finally can put the URL map back as it was, null included.
			string previousMap = Environment.GetEnvironmentVariable("GAME_URL_MAP");
			EngineHost.RegisterScene("Scene", () => CoreRulesScene.BuildUi());
			EngineHost.LoadScene("Scene");
			NGUIUtils.SceneInit();
			ShapeSearchPrefab();
			// Reset before the server starts so that no earlier network state mixes with this
			// test's requests; finally resets it again.
			net.CYTATEC.reset();
			// Every request gets the same reply, a one-element array holding only an e field,
			// which leads to the none-found message at the end.
			using (LocalServer server = new LocalServer(c => LocalServer.Reply(c, Encoding.UTF8.GetBytes("[{\"e\":1}]"))))
			{
				// Maps the game's server prefix onto the local server, so the page's calls are
				// recorded in server.Requests.
				Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://rpc-game.example/=" + server.Url);
				try
				{
					SearchOthers page = new SearchOthers(GameObject.Find("Windows").transform, null);
					page.activate(true);
					GameObject screen = GameObject.Find("Alliance Search(Clone)");
					UILabel invalid = screen.transform.Find("Label Invalid").GetComponent<UILabel>();
					UIInput input = screen.transform.Find("Input Search").GetComponent<UIInput>();
					Transform table = screen.transform.Find("Scroll View/Table");
					// The too-short message with its value placeholder filled with 3, the least
					// length searched for.
					string tooShort = Localizer.lookup("alliances", "search_tooShort", Localizer.sub("value", "3"));

					// The message already shows once the page is active, before any click.
					Assert.True(invalid.gameObject.activeSelf);
					Assert.Equal(tooShort, invalid.text);

					// Cleared so the next assertion proves that the click set the message again.
					invalid.text = string.Empty;
					// Six characters but only two letters: the spaces must not lift it past the
					// three-letter rule.
					input.value = "  ab  ";
					Assert.True(UICamera.Click(screen.transform.Find("Button Search").gameObject));
					EngineHost.RunFrames(5);
					Assert.Equal(tooShort, invalid.text);
					// Both rows stay hidden and no request went out, so the search stopped on the
					// client.
					Assert.False(table.GetChild(0).gameObject.activeSelf);
					Assert.False(table.GetChild(1).gameObject.activeSelf);
					Assert.Empty(server.Requests);

					input.value = "abc";
					Assert.True(UICamera.Click(screen.transform.Find("Button Search").gameObject));
					// The request is sent from another thread, so the test polls frames instead of
					// running a fixed count.
					Assert.True(RunWhileWaiting(() => server.Requests.Count > 0));
					Assert.Contains("alliance/find", server.Requests[0].Body);
					Assert.Contains("abc", server.Requests[0].Body);
					// The server answers with an error and no alliance: the page says none was found.
					Assert.True(RunWhileWaiting(() => invalid.text == Localizer.lookup("alliances", "search_none", null)));
				}
				finally
				{
					Environment.SetEnvironmentVariable("GAME_URL_MAP", previousMap);
					net.CYTATEC.reset();
				}
			}
		}
	}
	// An info window (a structure's upgrade, for one) with the purchase and bribe buttons side by side.
	public class InfoWindowTests : EngineTest
	{
		/// <summary>
		/// Forces the twin-button layout and counts each handler call in place of a real purchase
		/// or bribe.
		/// </summary>
		sealed class TwinButtonsWindow : Engine.InfoController
		{
			public int Purchases;
			public int Bribes;

			protected override bool ShowTwinButton
			{
				get { return true; }
			}

			protected override void OnPurchaseClick()
			{
				Purchases++;
			}

			protected override void OnBribeClick()
			{
				Bribes++;
			}
		}

		/// <summary>
		/// Walks the slash-separated path from parent, reusing children that exist and creating
		/// missing ones, then adds the components to the last node; for example "2 Buttons/Button
		/// Bribe/Label Header" creates "Button Bribe", and the later call for "2 Buttons/Button
		/// Bribe" reuses it and adds the UIButton.
		/// </summary>
		static GameObject Child(GameObject parent, string path, params Type[] components)
		{
			GameObject go = parent;
			foreach (string name in path.Split('/'))
			{
				Transform child = go.transform.Find(name);
				if (child == null)
				{
					child = new GameObject(name).transform;
					child.parent = go.transform;
				}
				go = child.gameObject;
			}
			foreach (Type type in components)
			{
				go.AddComponent(type);
			}
			return go;
		}

		[Fact]
		public void APurchaseOrBribeTapReachesTheWindowsHandler()
		{
			EngineHost.RegisterScene("Scene", () => CoreRulesScene.BuildUi());
			EngineHost.LoadScene("Scene");
			NGUIUtils.SceneInit();
			world.Player.load(null, world.UserSerialization.ELocation.Home);
			GameObject window = Child(GameObject.Find("Windows"), "Info");
			foreach (string label in new[] { "Label Title", "Label Desc", "Label Info", "2 Buttons/Button Purchase/Label Header", "2 Buttons/Button Bribe/Label Header", "2 Buttons/Button Bribe/Label", "2 Buttons/Button Bribe/Label Timer" })
			{
				Child(window, label, typeof(UILabel));
			}
			Child(window, "Button Close", typeof(UIButton));
			// The window's single purchase button, hidden while the twin buttons show.
			Child(window, "Button Purchase", typeof(UIButton));
			GameObject purchase = Child(window, "2 Buttons/Button Purchase", typeof(UIButton));
			GameObject bribe = Child(window, "2 Buttons/Button Bribe", typeof(UIButton));
			// The controller is added only after the whole hierarchy exists, and two frames run
			// before any click.
			TwinButtonsWindow controller = window.AddComponent<TwinButtonsWindow>();
			EngineHost.RunFrames(2);

			Assert.True(UICamera.Click(purchase));
			Assert.True(UICamera.Click(bribe));
			// Each click reached only its own handler: one purchase and one bribe.
			Assert.Equal(1, controller.Purchases);
			Assert.Equal(1, controller.Bribes);
		}
	}
}
