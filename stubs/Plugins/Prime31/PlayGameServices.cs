// Stand-in for Prime31's Play Game Services plug-in (Prime31.PlayGameServices). It answers as a device
// without Google Play Games: nobody is signed in, so scores are not sent and no leaderboard opens.
using System.Collections.Generic;

namespace Prime31
{
	public class GPGAchievementMetadata
	{
		public string achievementId;
		public int state;
	}

	public class PlayGameServices
	{
		// Signed out: there are no achievements to list, unlock or show.
		public static List<GPGAchievementMetadata> getAllAchievementMetadata()
		{
			return new List<GPGAchievementMetadata>();
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
		}

		public static void showAchievements()
		{
		}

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
