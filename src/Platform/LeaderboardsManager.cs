/*
 * Reports scores to and shows leaderboards through Prime31.PlayGameServices, and is active only
 * while PlayGameServicesManager reports a login. Game-side leaderboard names are mapped to service
 * ids before submitting.
 */
namespace Platform
{
	public class LeaderboardsManager
	{
		public const string LEADERBOARD_PLAYER_RATING = "rating";

		public static bool active { get { return PlayGameServicesManager.loggedIn; } }

		public LeaderboardsManager()
		{
		}

		public static void reportScore(long score, string leaderboard_id = null)
		{
			// A null id means the player rating board.
			string lid = leaderboard_id == null ? LEADERBOARD_PLAYER_RATING : leaderboard_id;
			Prime31.PlayGameServices.submitScore(getPlayGameServicesLeaderboardId(lid), score, string.Empty);
		}

		public static void show()
		{
			Prime31.PlayGameServices.showLeaderboards();
		}

		private static string getPlayGameServicesLeaderboardId(string leaderboard_id)
		{
			switch (leaderboard_id)
			{
			case LEADERBOARD_PLAYER_RATING:
				// The rating board maps to one of two ids chosen by BundleManager.superweapon; any
				// other id is passed through unchanged.
				return BundleManager.superweapon ? "YOUR_LEADERBOARD_ID_A" : "YOUR_LEADERBOARD_ID_B";
			}
			return leaderboard_id;
		}
	}
}
