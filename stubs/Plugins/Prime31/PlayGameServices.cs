// Stand-in for Prime31's Play Game Services plug-in (Prime31.PlayGameServices). It answers as a device
// without Google Play Games: nobody is signed in, so scores are not sent and no leaderboard opens.
namespace Prime31
{
	public class PlayGameServices
	{
		public static bool isSignedIn()
		{
			return false;
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
		}

		public static void showLeaderboards()
		{
		}
	}
}
