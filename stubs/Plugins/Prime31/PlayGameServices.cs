// Stand-in for Prime31's Play Game Services plug-in (Prime31.PlayGameServices). No Google service is
// reached: the device starts signed out, and signing in when the player asks signs in a local account
// whose id a setting gives (environment variable GAME_PLAY_GAMES_ID, "gpgs-local" when unset), with
// the friends that GAME_PLAY_GAMES_FRIENDS names (Play Games ids separated by ","). Unlocked
// achievements and submitted scores are kept for the process and logged.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GPGAchievementMetadata
	{
		public string achievementId;
		public int state;
	}

	public class GPGPlayerInfo
	{
		public string playerId;
		public string name;
	}

	public class PlayGameServices
	{
		// Play Games' achievement state: 0 unlocked.
		public const int STATE_UNLOCKED = 0;

		private static GPGPlayerInfo s_localPlayer;
		private static List<GPGAchievementMetadata> s_achievements = new List<GPGAchievementMetadata>();
		private static Dictionary<string, long> s_scores = new Dictionary<string, long>();

		public static void authenticate()
		{
			string id = Environment.GetEnvironmentVariable("GAME_PLAY_GAMES_ID");
			s_localPlayer = new GPGPlayerInfo { playerId = string.IsNullOrEmpty(id) ? "gpgs-local" : id, name = "Local Player" };
			UnityEngine.Debug.Log("Play Games: signed in as " + s_localPlayer.playerId);
		}

		public static void signOut()
		{
			s_localPlayer = null;
		}

		public static bool isSignedIn()
		{
			return s_localPlayer != null;
		}

		public static GPGPlayerInfo getLocalPlayerInfo()
		{
			return s_localPlayer;
		}

		// The signed-in player's friends, as the setting names them; none signed out.
		public static List<GPGPlayerInfo> getFriends()
		{
			List<GPGPlayerInfo> friends = new List<GPGPlayerInfo>();
			string names = Environment.GetEnvironmentVariable("GAME_PLAY_GAMES_FRIENDS");
			if (isSignedIn() && !string.IsNullOrEmpty(names))
			{
				foreach (string id in names.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
				{
					friends.Add(new GPGPlayerInfo { playerId = id, name = id });
				}
			}
			return friends;
		}

		public static List<GPGAchievementMetadata> getAllAchievementMetadata()
		{
			return isSignedIn() ? new List<GPGAchievementMetadata>(s_achievements) : new List<GPGAchievementMetadata>();
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			if (!isSignedIn() || s_achievements.Exists(a => a.achievementId == achievementId))
			{
				return;
			}
			s_achievements.Add(new GPGAchievementMetadata { achievementId = achievementId, state = STATE_UNLOCKED });
			UnityEngine.Debug.Log("Play Games: achievement unlocked " + achievementId);
		}

		public static void showAchievements()
		{
			UnityEngine.Debug.Log("Play Games: achievements [" + string.Join(", ", getAllAchievementMetadata().ConvertAll(a => a.achievementId)) + "]");
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			if (isSignedIn())
			{
				s_scores[leaderboardId] = score;
				UnityEngine.Debug.Log("Play Games: score " + score + " on " + leaderboardId);
			}
		}

		public static void showLeaderboards()
		{
			UnityEngine.Debug.Log("Play Games: leaderboards [" + string.Join(", ", new List<string>(s_scores.Keys).ConvertAll(k => k + " " + s_scores[k])) + "]");
		}
	}
}
