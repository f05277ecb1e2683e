using System.Collections.Generic;

namespace Platform
{
	/// <summary>
	/// The game's wrapper of the Play Game Services plug-in: sign-in, the signed-in player's id and
	/// friends, and the prompts that offer to link the game account with it. It runs beside
	/// GameCenterManager, which does the same on iOS.
	/// </summary>
	public partial class PlayGameServicesManager
	{
		public delegate void Callback();
		public delegate void OnError(string message);

		public const string PREF_GPGS_ID = "gpgs_id";
		public const string PREF_GPGS_IGNORE_ID = "gpgs_ignore";

		private static string s_id = null;
		private static string s_promptUserId = null;
		private static string s_promptUserName = null;
		private static bool s_linkPromptShown = false;
		private static Dictionary<string, string> s_friendIdToGameIdMap = new Dictionary<string, string>();

		public static bool loggedIn { get { return Prime31.PlayGameServices.isSignedIn(); } }

		/// <summary>
		/// The Play Games id of the signed-in player, kept from the last sign-in; null signed out.
		/// </summary>
		public static string id { get { return loggedIn ? s_id : null; } }

		public static Dictionary<string, string> friends { get { return s_friendIdToGameIdMap; } }

		/// <summary>
		/// Signs in. At start-up (not interactive) a device without a signed-in player goes on
		/// without the services; when the player asked to sign in, that is a failure.
		/// </summary>
		public static void init(Callback onInitComplete, OnError onInitFailed, bool interactive)
		{
			if (loggedIn)
			{
				s_id = UnityEngine.PlayerPrefs.GetString(PREF_GPGS_ID, s_id);
				onInitComplete();
			}
			else if (interactive && onInitFailed != null)
			{
				onInitFailed("not signed in to Play Games");
			}
			else
			{
				onInitComplete();
			}
		}

		/// <summary>
		/// Signs out here: the player's id and friends are forgotten, the server link stays.
		/// </summary>
		public static void signOut()
		{
			s_id = null;
			s_friendIdToGameIdMap.Clear();
			s_linkPromptShown = false;
		}

		/// <summary>
		/// Reads the signed-in player's friends; onLoaded runs once they are read. Signed out
		/// there are none to read.
		/// </summary>
		public static void loadFriends(Callback onLoaded)
		{
			if (!loggedIn)
			{
				return;
			}
			if (onLoaded != null)
			{
				onLoaded();
			}
		}

		public static void setOverwritePromptUser(string promptUid, string promptName)
		{
			s_promptUserId = promptUid;
			s_promptUserName = promptName;
		}
	}
}
