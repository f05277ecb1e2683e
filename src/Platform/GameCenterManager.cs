/*
 * Holds Game Center session data, the friend list, avatars and link-prompt state in static fields
 * that the whole app reads. loadFriends fills s_gcIdToGameIdMap with friend ids mapped to null and
 * caches their avatars; lookupGameUserIdsForFriendIds sends those ids to User.lookup, and
 * onLookupSuccess writes back the matching game user ids. getImage then walks the map in reverse,
 * from game user id to Game Center id, to find a cached avatar. onComplete and onFailure clear
 * both stored init callbacks after running one of them. refreshPrompts finds the game account tied
 * to the local Game Center id, and shouldShowOverwritePrompt reads that result later.
 */
using net;
using System;
using rpc;
using Player = world.Player;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using settings;
using world;
using utils;
using System.Linq;
using System.Collections.Generic;

namespace Platform
{
	public class GameCenterManager : MonoBehaviour
	{
		public delegate void Callback();
		public delegate void OnError(string message);

		/// <summary>
		/// Besides naming a PlayerPrefs key, this string is the key under which User.lookup results
		/// nest Game Center users (onLookupSuccess, refreshPrompts, linkSuccess).
		/// </summary>
		public const string PREF_GAME_CENTER_ID = "gc_id";
		public const string PREF_GAME_CENTER_LINK_PROMPT = "gc_link";
		public const string PREF_GAME_CENTER_IGNORE_ID = "gc_ignore";

		/// <summary>
		/// Set by the constructor, so it points at the most recently created component.
		/// </summary>
		public static GameCenterManager instance = null;
		private static string s_id = null;
		private static string s_name = null;
		private static Callback s_onInitComplete = null;
		public static Callback s_onFriendsLoaded = null;
		private static OnError s_onInitFailed = null;
		private static bool s_linkPromptShown = false;
		private static string s_publicKeyURL = null;
		private static string s_signature = null;
		private static string s_salt = null;
		private static ulong s_timestamp = 0;
		private static bool s_timedOut = false;
		/// <summary>
		/// Game Center friend id to game user id as a string; the value stays null until a lookup
		/// answers for that friend.
		/// </summary>
		private static Dictionary<string, string> s_gcIdToGameIdMap = new Dictionary<string, string>();
		/// <summary>
		/// Keyed by Game Center id; a null value means the avatar was judged blank by isBlank.
		/// </summary>
		private static Dictionary<string, Texture2D> s_gcImages = new Dictionary<string, Texture2D>();
		private static string s_promptUserId = null;
		private static string s_promptUserName = null;

		public static string id { get { return s_id; } }
		/// <summary>
		/// Login state comes only from the auth timestamp being non-zero.
		/// </summary>
		public static bool loggedIn { get { return (s_timestamp != 0); } }
		public static string userName { get { return s_name; } }
		public static Dictionary<string, string> friends { get { return s_gcIdToGameIdMap; } }
		/// <summary>
		/// For the current user, returns the local avatar only if it is wider than
		/// AllianceProfileMinSize. For anyone else, scans the map for the first entry whose game id
		/// equals uid and returns its cached avatar, which may be null.
		/// </summary>
		public static Texture2D getImage(string uid)
		{
		    // Check for self
		    if (uid == CYTATEC.instance.getUserId().ToString())
		    {
				if (Social.localUser == null || Social.localUser.image == null ||
				    Social.localUser.image.width <= ClientSettings.AllianceProfileMinSize) return null;
		        return Social.localUser.image;
		    }
		    foreach (KeyValuePair<string, string> pair in s_gcIdToGameIdMap)
		    {
				if (pair.Value == uid && s_gcImages.ContainsKey(pair.Key)) return s_gcImages[pair.Key];
		    }
			return null;
		}
		public static string publicKeyURL { get { return s_publicKeyURL; } }
		public static string signature { get { return s_signature; } }
		public static string salt { get { return s_salt; } }
		public static ulong timestamp { get { return s_timestamp; } }
		public static bool linkPromptShown { get { return s_linkPromptShown; } }
		/// <summary>
		/// Linked needs a login, a known Game Center id, and that id matching the one stored on the
		/// game account.
		/// </summary>
		public static bool linked { get { return (loggedIn && !string.IsNullOrEmpty(s_id) && CYTATEC.instance.getGameCenterId() == s_id); } }

		public GameCenterManager()
		{
			instance = this;
		}

		public static void init(Callback onInitComplete, OnError onInitFailed = null)
		{
			onInitComplete.Invoke();
			return;
		}

		private static void onComplete()
		{
			if (s_onInitComplete != null)
			{
				s_onInitComplete();
				s_onInitComplete = null;
				s_onInitFailed = null;
			}
		}

		/// <summary>
		/// Acts only while an init callback is still pending, then routes through onFailure as an
		/// "auth timeout".
		/// </summary>
		private static void onTimeout(object data)
		{
			if (s_onInitFailed != null || s_onInitComplete != null)
			{
				if (!s_timedOut)
				{
					s_timedOut = true;
				}

				onFailure("auth timeout");

			}
		}

		/// <summary>
		/// A player with no saved Game Center id in PlayerPrefs gets the completion path instead of
		/// an error. With a failure callback set, the failure is logged and reported, and both
		/// callbacks are cleared so neither can fire again.
		/// </summary>
		private static void onFailure(string message)
		{
			if (!PlayerPrefs.HasKey(PREF_GAME_CENTER_ID))
			{
				onComplete();
				return;
			}

			if (s_onInitFailed != null)
			{
				Logger.Crash("[GameCenterManager] failure: " + message);
				s_onInitFailed(message);
				s_onInitComplete = null;
				s_onInitFailed = null;
			}
			else
			{
				onComplete();
			}
		}

		/// <summary>
		/// Friends already in the map are skipped entirely, avatar included. A new friend gets a
		/// null game id, and gets an avatar entry only if the profile has an image.
		/// s_onFriendsLoaded runs only when loading succeeds.
		/// </summary>
		private static void loadFriends()
		{
			Social.localUser.LoadFriends(delegate(bool success)
			{
				if (success)
				{
					foreach (IUserProfile profile in Social.localUser.friends)
					{
						if (!s_gcIdToGameIdMap.ContainsKey(profile.id))
						{
							s_gcIdToGameIdMap.Add(profile.id, null);
							if (profile.image != null && !s_gcImages.ContainsKey(profile.id))
							{
								if (isBlank(profile.image))
								{
									s_gcImages[profile.id] = null;
								}
								else
								{
									s_gcImages[profile.id] = Instantiate(profile.image) as Texture2D;
								}
							}
						}
					}

					if(s_onFriendsLoaded != null) s_onFriendsLoaded();
				}
			});
		}

		// used to tell if we can show the gc friends tab on the Home > Alliance screen
		public static Boolean friendsLoaded()
		{
			// A non-empty map counts as loaded even before any game ids are resolved.
			return (s_gcIdToGameIdMap.Count > 0);
		}

		public static void lookupGameUserIdsForFriendIds()
		{
			if (s_gcIdToGameIdMap.Count > 0)
			{
				// Sends every friend id in the map, including ones already resolved.
				ResponsePromise promise = User.lookup(new List<string>(s_gcIdToGameIdMap.Keys).ToArray(), null);
				promise.onSuccess = new ResponsePromise.OnData(onLookupSuccess);
				promise.onFailure = new ResponsePromise.OnError(onLookupFailure);
			}
		}

		/// <summary>
		/// An image no wider than AllianceProfileMinSize counts as blank. Otherwise every pixel is
		/// compared with pixel (0,0); for example, a uniform 64x64 image takes 4096 reads and
		/// returns true.
		/// </summary>
		private static bool isBlank(Texture2D tex)
		{
		    int w = tex.width; int h = tex.height;
		    if (w <= ClientSettings.AllianceProfileMinSize) return true;
		    Color empty = tex.GetPixel(0, 0);
		    for (int i = 0; i < w; ++i)
		    {
		        for (int j = 0; j < h; ++j)
		        {
		            if (tex.GetPixel(i, j) != empty) return false;
		        }
		    }
		    return true;
		}

		private static void onLookupFailure(int code)
		{
		    
		}

		/// <summary>
		/// Expects the shape {"gc_id": {gcid: {"game_uid": Int64}}}; for example
		/// {"gc_id":{"G:1":{"game_uid":42}}} sets map["G:1"] to "42". Ids not already in the map
		/// are added.
		/// </summary>
		private static void onLookupSuccess(object data)
		{
			if (data is Dictionary<string, object>)
			{
				Dictionary<string, object> results = data as Dictionary<string, object>;
				if (results.ContainsKey(PREF_GAME_CENTER_ID))
				{
					Dictionary<string, object> users = results[PREF_GAME_CENTER_ID] as Dictionary<string, object>;
					Dictionary<string, object> user;
					foreach (string gcid in users.Keys)
					{
						user = users[gcid] as Dictionary<string, object>;
						s_gcIdToGameIdMap[gcid] = ((Int64)user["game_uid"]).ToString();;
					}
				}
			}
		}

		public static void reportLeaderboardScore(long score, string leaderboard_id = null)
		{
			return;
		}

		public static void showLeaderboardUI()
		{
			return;
		}

		public static void reportAchievement(string achievement_id)
		{
			return;
		}

		public static bool hasAchievement(string achievement_id)
		{
			return false;
		}

		public static void resetAchievements()
		{
			return;
		}

		public static void showAchievementsUI()
		{
			return;
		}


		private static void loadAchievements()
		{
		}

		/// <summary>
		/// Any dictionary reply means the link was refused. The alert it shows depends on the key
		/// present: "gc_id", then "name", otherwise a generic error. Any other reply counts as
		/// success: the game account is marked linked and a success popup is shown. The return
		/// value tells the caller which case happened.
		/// </summary>
		public static bool linkSuccess(object data)
		{
			if (data is Dictionary<string, object>)
			{
				Dictionary<string, object> results = data as Dictionary<string, object>;
				if (results.ContainsKey(PREF_GAME_CENTER_ID))
				{
					alert(Localizer.lookup("notices", "gameCenterLinkAnotherAccount"));
				}
				else if (results.ContainsKey("name"))
				{
					alert(Localizer.lookup("notices", "gameCenterLinkAnotherUser", Localizer.sub("name", results["name"].ToString())));
				}
				else
				{
					alert(Localizer.lookup("notices", "gameCenterError"));
				}
				return false;
			}
			else
			{
				CYTATEC.instance.gameCenterLinked();
				alert(Localizer.lookup("notices", "gameCenterLinkComplete"), Localizer.lookup("ui", "success"));
				return true;
			}
		}

		public static void showOverwritePrompt(Callback onPopupClosed)
		{
			return;
		}

		/// <summary>
		/// Prompts only when a lookup found some other game account, the saved ignore id is not the
		/// current Game Center id, and the ADD_PROMPT tutorial step is done.
		/// </summary>
		public static bool shouldShowOverwritePrompt(Player player)
		{
			if (string.IsNullOrEmpty(s_promptUserId) && string.IsNullOrEmpty(s_promptUserName)) return false;

			if (s_promptUserId == CYTATEC.instance.getUserId().ToString()) return false;

			if (PlayerPrefs.HasKey(PREF_GAME_CENTER_IGNORE_ID) && PlayerPrefs.GetString(PREF_GAME_CENTER_IGNORE_ID) == s_id) return false;

			if (!player.TutorialData.isDone(TutorialData.Steps.ADD_PROMPT)) return false;

			return true;
		}

		public static void setOverwritePromptUser(string promptUid, string promptName)
		{
			s_promptUserId = promptUid;
			s_promptUserName = promptName;
		}

		public static void showLinkPrompt()
		{
			return;
		}

		public static bool shouldShowLinkButton()
		{
			return false;
		}

		public static bool shouldShowLinkPrompt(Player player)
		{
			return false;
		}

		/// <summary>
		/// Closing the Ok popup invokes OnSetStartingLayer. Without a header argument, the
		/// localized error title is used.
		/// </summary>
		private static void alert(string message, string header = null)
		{
			Engine.PopupLayer layer = new Engine.PopupLayer(message, Engine.PopupLayer.EType.Ok, delegate(Engine.PopupLayer.EResult result, object obj)
			{
				WorldDispatcher.instance.OnSetStartingLayer.Invoke();
			}, null);
			layer.Header = header != null ? header : Localizer.lookup("ui", "error");
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			layer.Icon = "ic_DroneUnit";
			Engine.LayerManager.Current.addLayer(layer);
		}

		/// <summary>
		/// Prompt state is cleared before the lookup, so an unanswered lookup leaves no prompt. The
		/// query runs only when the game is logged in and the local Game Center id differs from the
		/// linked one. The prompt user is set only when that Game Center id maps to a different
		/// game uid.
		/// </summary>
		private static void refreshPrompts()
		{
			s_linkPromptShown = false;
			s_promptUserName = null;
			s_promptUserId = null;
			if (CYTATEC.instance.isLoggedIn() && Social.localUser.id != CYTATEC.instance.getGameCenterId())
			{
				ResponsePromise promise = User.lookup(new string[] { Social.localUser.id }, null);
				promise.onSuccess = delegate(object data){
					if (data is Dictionary<string, object>)
					{
						Dictionary<string, object> results = data as Dictionary<string, object>;
						if (results.ContainsKey(PREF_GAME_CENTER_ID))
						{
							Dictionary<string, object> gcUsers = results[PREF_GAME_CENTER_ID] as Dictionary<string, object>;
							Dictionary<string, object> gcUser = gcUsers[Social.localUser.id] as Dictionary<string, object>;
							if (gcUser.ContainsKey("game_uid") && gcUser.ContainsKey("name"))
							{
								string uid = gcUser["game_uid"].ToString();
								if (uid != CYTATEC.instance.getUserId().ToString())
								{
									s_promptUserId = uid;
									s_promptUserName = gcUser["name"].ToString();
								}
							}
						}
					}
				};
			}
		}
	}
}
