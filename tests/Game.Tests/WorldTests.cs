using System.Collections.Generic;
using settings;
using world;
using Xunit;
using zonewar;

namespace Game.Tests
{
	public class ZoneWarTests : EngineTest
	{
		const string ENEMY = "567596a8fedc6f056ab7acd9";

		// A player of no alliance (the zone war's sandbox), and a war of two rounds whose states
		// end as soon as the client enters them.
		static void SetUp()
		{
			Player.load(new Dictionary<string, object>(), UserSerialization.ELocation.Home).Alliance = "";
			ZoneWarSettings.Init(new Dictionary<string, object> { { "zoneWar", new Dictionary<string, object> {
				{ "MapSize", 7 }, { "Rounds", 2 }, { "LobbyTime", 0 }, { "PlacementTime", 0 }, { "RoundTime", 0 },
				{ "EndRoundTime", 0 }, { "InactiveTime", 0 } } } });
		}

		// The war's state as the server sends it: the state's key and round, with empty lists but
		// for the hexes' owners and the log.
		static Dictionary<string, object> War(string state, int round, Dictionary<string, object> owners, params string[] logs)
		{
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
			return state.getHint() + " " + state.getRound();
		}

		[Fact]
		public void AWarFoundInItsPlacementWithAnUnseenHexEndsTheRoundThenRunsItsRoundsToTheSchedule()
		{
			SetUp();
			List<string> seen = new List<string>();
			ZoneWarDispatcher.onEvent record = () => seen.Add(Now());
			ZoneWarDispatcher.Instance.OnStateUpdated += record;
			try
			{
				ZoneWarManager.Init(War("placement", 0, new Dictionary<string, object>(), "7;hex;" + ENEMY + ";1,1"));
				seen.Add(Now());
				Assert.True(Player.getPlayer().ZoneWar.isDone("7"));
				for (int i = 0; i < 8; i++)
				{
					ZoneWarManager.Update(0f);
				}
			}
			finally
			{
				ZoneWarDispatcher.Instance.OnStateUpdated -= record;
			}
			Assert.Equal(new[] {
				Hint("endround") + " 1", Hint("placement") + " 2", Hint("active") + " 2",
				Hint("endround") + " 2", Hint("inactive") + " 2", Hint("schedule") + " 0" }, seen);
		}

		[Fact]
		public void TheEnemysHexesComeInItsOwnViewAndAreTurnedHalfRoundBesideThePlayers()
		{
			SetUp();
			ZoneWarManager.Init(War("active", 0, new Dictionary<string, object> {
				{ "", new List<object> { "0,0", "1,1" } }, { ENEMY, new List<object> { "0,0" } } }));
			ZoneWarState state = ZoneWarManager.Instance.State;

			Assert.Equal("", state.hexOwner(1, 1));
			Assert.Equal(ENEMY, state.hexOwner(6, 6));
			Assert.Null(state.hexOwner(0, 6));
			Assert.True(state.hasEnemyNeighbour(5, 6, ""));
			Assert.True(state.hasEnemyNeighbour(6, 5, ""));
			Assert.False(state.hasEnemyNeighbour(4, 6, ""));
			Assert.False(state.hasEnemyNeighbour(1, 1, ""));
		}
	}
}
