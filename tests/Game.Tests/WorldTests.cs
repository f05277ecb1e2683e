/*
 * Checks zone wars, the build queue screen and wall repair on in-memory player data. The zone war
 * tests use settings whose phases take no time. They feed a state shaped like the server's to
 * ZoneWarManager.Init, then read hints, rounds, hex owners and member positions. The enemy's hexes
 * are given in its own coordinates. The build queue test builds slots by hand and checks which
 * state child each element type shows. The wall test destroys walls, starts a repair and checks
 * that every spot stands, disposing the managers in finally.
 */
using System.Collections.Generic;
using settings;
using UnityEngine;
using world;
using Xunit;
using zonewar;

namespace Game.Tests
{
	public class ZoneWarTests : EngineTest
	{
		/// <summary>
		/// Used both as a key in h_owners and inside a log entry.
		/// </summary>
		const string ENEMY = "567596a8fedc6f056ab7acd9";

		// A player of no alliance (the zone war's sandbox), and a war of two rounds whose states
		// end as soon as the client enters them.
		static void SetUp()
		{
			// The empty alliance string is also the player's own key in h_owners below.
			Player.load(new Dictionary<string, object>(), UserSerialization.ELocation.Home).Alliance = "";
			// MapSize 7 gives coordinates 0 to 6, and with zero times each phase ends at the next
			// update.
			ZoneWarSettings.Init(new Dictionary<string, object> { { "zoneWar", new Dictionary<string, object> {
				{ "MapSize", 7 }, { "Rounds", 2 }, { "LobbyTime", 0 }, { "PlacementTime", 0 }, { "RoundTime", 0 },
				{ "EndRoundTime", 0 }, { "InactiveTime", 0 } } } });
		}

		// The war's state as the server sends it: the state's key and round, with empty lists but
		// for the hexes' owners and the log.
		static Dictionary<string, object> War(string state, int round, Dictionary<string, object> owners, params string[] logs)
		{
			// Every key the state reads is present, mostly empty; a_score is null.
			return new Dictionary<string, object> {
				{ "a_list", new List<object>() }, { "m_list", new Dictionary<string, object>() },
				{ "m_positions", new Dictionary<string, object>() }, { "m_turns", new Dictionary<string, object>() },
				{ "m_defense", new Dictionary<string, object>() }, { "m_score", new Dictionary<string, object>() },
				{ "m_counter", new Dictionary<string, object>() }, { "m_attacks", new Dictionary<string, object>() },
				{ "h_owners", owners }, { "logs", new List<object>(logs) },
				{ "state", new Dictionary<string, object> { { "cs", state }, { "r", round }, { "sd", new Dictionary<string, object>() } } },
				{ "a_score", null } };
		}

		static string Hint(string state)
		{
			return utils.Localizer.lookup("ui", "zonewar_hint_" + state);
		}

		static string Now()
		{
			ZoneWarState state = ZoneWarManager.Instance.State;
			// Hint and round joined by a space, the same shape as the Hint(x) + " n" values
			// expected below.
			return state.getHint() + " " + state.getRound();
		}

		[Fact]
		public void AWarFoundInItsPlacementWithAnUnseenHexEndsTheRoundThenRunsItsRoundsToTheSchedule()
		{
			SetUp();
			List<string> seen = new List<string>();
			// Records the state at each update event, after the one recorded just after Init.
			ZoneWarDispatcher.onEvent record = () => seen.Add(Now());
			ZoneWarDispatcher.Instance.OnStateUpdated += record;
			try
			{
				// The log entry starts with 7, and after Init the player's zone war reports 7 as
				// done.
				ZoneWarManager.Init(War("placement", 0, new Dictionary<string, object>(), "7;hex;" + ENEMY + ";1,1"));
				seen.Add(Now());
				Assert.True(Player.getPlayer().ZoneWar.isDone("7"));
				// Eight updates; the expected list shows that no further event comes after
				// schedule.
				for (int i = 0; i < 8; i++)
				{
					ZoneWarManager.Update(0f);
				}
			}
			finally
			{
				ZoneWarDispatcher.Instance.OnStateUpdated -= record;
			}
			// Found in the placement of round 0, the war goes straight to endround 1, then through
			// placement, active, endround and inactive of round 2, the last round, and ends at
			// schedule with round 0.
			Assert.Equal(new[] {
				Hint("endround") + " 1", Hint("placement") + " 2", Hint("active") + " 2",
				Hint("endround") + " 2", Hint("inactive") + " 2", Hint("schedule") + " 0" }, seen);
		}

		[Fact]
		public void TheEnemysHexesComeInItsOwnViewAndAreTurnedHalfRoundBesideThePlayers()
		{
			SetUp();
			// The player's alliance holds 0,0 and 1,1; the enemy lists 0,0 in its own view.
			ZoneWarManager.Init(War("active", 0, new Dictionary<string, object> {
				{ "", new List<object> { "0,0", "1,1" } }, { ENEMY, new List<object> { "0,0" } } }));
			ZoneWarState state = ZoneWarManager.Instance.State;

			Assert.Equal("", state.hexOwner(1, 1));
			// On a 7-wide map the enemy's 0,0 is turned half round to 6,6: each coordinate c
			// becomes 6 - c.
			Assert.Equal(ENEMY, state.hexOwner(6, 6));
			// Corner 0,6 belongs to no one and reads as null.
			Assert.Null(state.hexOwner(0, 6));
			// 5,6 and 6,5 touch the enemy's 6,6; 4,6 is two steps off, and 1,1 has no enemy beside
			// it.
			Assert.True(state.hasEnemyNeighbour(5, 6, ""));
			Assert.True(state.hasEnemyNeighbour(6, 5, ""));
			Assert.False(state.hasEnemyNeighbour(4, 6, ""));
			Assert.False(state.hasEnemyNeighbour(1, 1, ""));
		}

		[Fact]
		public void APressOnAnAllianceHexPlacesThePlayerThereAndOnlyThere()
		{
			SetUp();
			ZoneWarManager.Init(War("placement", 0, new Dictionary<string, object> {
				{ "", new List<object> { "0,0", "1,0" } }, { ENEMY, new List<object> { "0,0" } } }));
			ZoneWarState state = ZoneWarManager.Instance.State;

			// Not placed before any click.
			Assert.False(state.isMemberActive(state.LocalMember));
			// Clicks go to 0,0 and 1,0, both the alliance's, then to the enemy's 6,6 (its 0,0).
			// The player ends on 1,0, not on 0,0, and the enemy hex does not take them.
			state.hexClicked(0, 0);
			state.hexClicked(1, 0);
			state.hexClicked(6, 6);
			Assert.Equal(new Vector2(1, 0), state.getMemberPosition(state.LocalMember));
			Assert.False(state.HexStates(0, 0).hasMember(state.LocalMember));
			Assert.Equal("", state.HexStates(1, 0).getOwningAlliance());
			Assert.True(state.isMemberActive(state.LocalMember));
		}
	}

	public class BuildQueueTests : EngineTest
	{
		// A queue slot as the support screen's prefab has it: one child per state, the building
		// card with its slider, time label and cancel button, and the icon.
		static Transform Slot()
		{
			Transform slot = new GameObject("Slot").transform;
			foreach (string name in new[] { "Locked", "Progress", "Ready", "Empty", "Waiting", "Sprite Icon" })
			{
				new GameObject(name).transform.parent = slot;
			}
			slot.Find("Sprite Icon").gameObject.AddComponent<UISprite>();
			Transform card = slot.Find("Progress");
			// The cancel button, slider and label sit under Progress, the building card.
			new GameObject("Button Cancel").transform.parent = card;
			new GameObject("Slider").AddComponent<UISlider>().transform.parent = card;
			new GameObject("Label").AddComponent<UILabel>().transform.parent = card;
			return slot;
		}

		/// <summary>
		/// Reads activeSelf of the five state children in a fixed order, Locked, Progress, Ready,
		/// Empty, Waiting, so each expected array has a single true at its state's place.
		/// </summary>
		static bool[] Shown(Transform slot)
		{
			List<bool> shown = new List<bool>();
			foreach (string name in new[] { "Locked", "Progress", "Ready", "Empty", "Waiting" })
			{
				shown.Add(slot.Find(name).gameObject.activeSelf);
			}
			return shown.ToArray();
		}

		[Fact]
		public void EachElementShowsItsPowersPlaceInTheQueueAndTheBuildingOneItsShareDoneAndTimeLeft()
		{
			PowerTemplate shield = new PowerTemplate { Id = "shield", Icon = "ic_Shield", BuildTime = 60 };
			PowerTemplate.PowerTemplates = new Dictionary<string, PowerTemplate> { { "shield", shield } };
			// Power 1 ends 15 seconds from now; power 2, queued behind it, ends at 75, that is 15
			// plus its own 60-second build.
			long now = utils.TimeUtils.getServerTime();
			Player.load(new Dictionary<string, object> { { Player.PLAYER_POWERS, new List<object> {
				new Dictionary<string, object> { { "i", 1 }, { "t", "shield" }, { "s", (int)PowersData.Type.READY }, { "m", now + 15 } },
				new Dictionary<string, object> { { "i", 2 }, { "t", "shield" }, { "s", (int)PowersData.Type.QUEUED }, { "m", now + 75 } } } } },
				UserSerialization.ELocation.Home);

			Transform building = Slot(), waiting = Slot(), ready = Slot(), empty = Slot();
			// The screen updates its elements each frame; the first update is the one that knows
			// the power (init runs from the base constructor, before the id is kept).
			new BuildingQueueElement(building, shield, 1).update(0.1f);
			// These three elements show their state from the constructor alone, with no update.
			new WaitingQueueElement(waiting, shield, 2);
			new ReadyQueueElement(ready, shield, 3);
			new EmptyQueueElement(empty);

			Assert.Equal(new[] { false, true, false, false, false }, Shown(building));
			Assert.Equal(new[] { false, false, false, false, true }, Shown(waiting));
			Assert.Equal(new[] { false, false, true, false, false }, Shown(ready));
			Assert.Equal(new[] { false, false, false, true, false }, Shown(empty));
			Assert.Equal("ic_Shield", waiting.Find("Sprite Icon").GetComponent<UISprite>().spriteName);
			Assert.False(empty.Find("Sprite Icon").gameObject.activeSelf);
			// 15 of the 60 seconds left (14 when a second has turned since).
			Assert.InRange(building.GetComponentInChildren<UISlider>().value, 0.74f, 0.77f);
			Assert.Contains(building.Find("Progress/Label").GetComponent<UILabel>().text, new[] { utils.TimeUtils.format(15), utils.TimeUtils.format(14) });
		}
	}

	public class WallTests : EngineTest
	{
		[Fact]
		public void RepairMakesEveryDestroyedWallStandAgain()
		{
			Player.load(new Dictionary<string, object>(), UserSerialization.ELocation.Home);
			WorldDispatcher.Init();
			WallManager.Init(UserSerialization.ELocation.Home);
			try
			{
				WallManager walls = WallManager.Instance;
				// Three walls in a row on y 4; the outer two are destroyed and the middle one
				// stays standing.
				walls.addWall(3, 4, "wall01", false, false);
				walls.addWall(4, 4, "wall01", false, false);
				walls.addWall(5, 4, "wall01", false, false);
				walls.destroyWall(3, 4, "wall01", true, false);
				walls.destroyWall(5, 4, "wall01", true, false);
				Assert.True(walls.isDestroyed(3, 4));

				world.repair.Repair.startRepair();

				// wallExists fills id through ref, and the loop reuses one variable for it.
				string id = null;
				for (int x = 3; x <= 5; x++)
				{
					Assert.False(walls.isDestroyed(x, 4));
					Assert.True(walls.wallExists(x, 4, ref id));
				}
			}
			finally
			{
				// Disposed in finally, even when an assertion fails, so the walls and dispatcher
				// do not reach later tests.
				WallManager.Dispose();
				WorldDispatcher.Dispose();
			}
		}
	}
}
