using System.Collections.Generic;
using UnityEngine;
using net;
using world;
using utils;

namespace Platform
{
	/// <summary>
	/// The game's wrapper of the Play Game Services plug-in: sign-in, the signed-in player's id and
	/// friends, and the prompts that offer to link the game account with it. It runs beside
	/// GameCenterManager, which does the same on iOS.
	/// </summary>
	public class PlayGameServicesManager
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
		/// Linked when the signed-in player's id is the one the server keeps for this user.
		/// </summary>
		public static bool linked { get { return loggedIn && !string.IsNullOrEmpty(id) && CYTATEC.instance.getPlayGameServicesId() == id; } }

		/// <summary>
		/// Signs in. At start-up (not interactive) a device without a signed-in player goes on
		/// without the services; when the player asked, the plug-in signs in, and a sign-in that
		/// fails is a failure.
		/// </summary>
		public static void init(Callback onInitComplete, OnError onInitFailed, bool interactive)
		{
			if (!loggedIn && interactive)
			{
				Prime31.PlayGameServices.authenticate();
			}
			if (loggedIn)
			{
				s_id = Prime31.PlayGameServices.getLocalPlayerInfo().playerId;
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
			Prime31.PlayGameServices.signOut();
			s_id = null;
			s_friendIdToGameIdMap.Clear();
			s_linkPromptShown = false;
		}

		/// <summary>
		/// Reads the signed-in player's friends and looks up the game users behind them;
		/// onLoaded runs once they are read. Signed out there are none to read.
		/// </summary>
		public static void loadFriends(Callback onLoaded)
		{
			if (!loggedIn)
			{
				return;
			}
			List<string> ids = Prime31.PlayGameServices.getFriends().ConvertAll(f => f.playerId);
			ResponsePromise promise = rpc.User.lookup(null, ids.ToArray());
			promise.onSuccess = delegate(object data)
			{
				Dictionary<string, object> found = data as Dictionary<string, object>;
				Dictionary<string, object> users = found != null && found.ContainsKey(PREF_GPGS_ID) ? found[PREF_GPGS_ID] as Dictionary<string, object> : null;
				foreach (string friendId in ids)
				{
					s_friendIdToGameIdMap[friendId] = users != null && users.ContainsKey(friendId) ? settings.SettingsReader.getPossibleString((Dictionary<string, object>)users[friendId], "game_uid") : null;
				}
				if (onLoaded != null)
				{
					onLoaded();
				}
			};
		}

		public static void setOverwritePromptUser(string promptUid, string promptName)
		{
			s_promptUserId = promptUid;
			s_promptUserName = promptName;
		}

		/// <summary>
		/// The server's answer to a link: a dictionary means it was refused (the Play Games
		/// account belongs to another game account). True when the link is made.
		/// </summary>
		public static bool linkSuccess(object data)
		{
			if (data is Dictionary<string, object>)
			{
				Dictionary<string, object> results = data as Dictionary<string, object>;
				if (results.ContainsKey(PREF_GPGS_ID))
				{
					alert(Localizer.lookup("notices", "gPlayLinkAnotherAccount"));
				}
				else if (results.ContainsKey("name"))
				{
					alert(Localizer.lookup("notices", "gPlayLinkAnotherUser", Localizer.sub("name", results["name"].ToString())));
				}
				else
				{
					alert(Localizer.lookup("notices", "gPlayError"));
				}
				return false;
			}
			CYTATEC.instance.gPlayGameServicesLinked();
			PlayerPrefs.SetString(PREF_GPGS_ID, id);
			alert(Localizer.lookup("notices", "gPlayLinkComplete"), Localizer.lookup("ui", "success"));
			return true;
		}

		/// <summary>
		/// Offered to a device signed in to Play Games when the session named another game account
		/// on that Play Games account: not this player, not an id the player chose to ignore, and
		/// only after the tutorial's prompt step.
		/// </summary>
		public static bool shouldShowOverwritePrompt(Player player)
		{
			if (!loggedIn) return false;

			if (string.IsNullOrEmpty(s_promptUserId) && string.IsNullOrEmpty(s_promptUserName)) return false;

			if (s_promptUserId == CYTATEC.instance.getUserId().ToString()) return false;

			if (PlayerPrefs.HasKey(PREF_GPGS_IGNORE_ID) && PlayerPrefs.GetString(PREF_GPGS_IGNORE_ID) == s_promptUserId) return false;

			if (!player.TutorialData.isDone(TutorialData.Steps.ADD_PROMPT)) return false;

			return true;
		}

		/// <summary>
		/// Asks whether to load the other game account on this Play Games account. No keeps this
		/// one and ignores that account from now on; Yes signs out of Play Games and forgets the
		/// ignored id: the game account stays this one, and it is asked again only once the device
		/// signs in to Play Games again.
		/// onPopupClosed runs either way.
		/// </summary>
		public static void showOverwritePrompt(Callback onPopupClosed)
		{
			string promptUserId = s_promptUserId;
			Engine.PopupLayer layer = new Engine.PopupLayer(Localizer.lookup("notices", "gPlayOverwritePrompt", Localizer.sub("name", s_promptUserName ?? string.Empty)),
				Engine.PopupLayer.EType.YesNo, delegate(Engine.PopupLayer.EResult result, object obj)
			{
				if (result == Engine.PopupLayer.EResult.No)
				{
					PlayerPrefs.SetString(PREF_GPGS_IGNORE_ID, promptUserId);
				}
				else if (result == Engine.PopupLayer.EResult.Yes)
				{
					PlayerPrefs.DeleteKey(PREF_GPGS_IGNORE_ID);
					signOut();
				}
				setOverwritePromptUser(null, null);
				if (onPopupClosed != null)
				{
					onPopupClosed();
				}
			}, null);
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			Engine.LayerManager.Current.addLayer(layer);
		}

		/// <summary>
		/// Offered once a session to a signed-in player whose Play Games account is not linked yet,
		/// after the tutorial's prompt step.
		/// </summary>
		public static bool shouldShowLinkPrompt(Player player)
		{
			return loggedIn && !linked && !s_linkPromptShown && player.TutorialData.isDone(TutorialData.Steps.ADD_PROMPT);
		}

		/// <summary>
		/// Asks to link the Play Games account; Yes links it on the server.
		/// </summary>
		public static void showLinkPrompt()
		{
			s_linkPromptShown = true;
			Engine.PopupLayer layer = new Engine.PopupLayer(Localizer.lookup("notices", "gPlayLinkPrompt"), Engine.PopupLayer.EType.YesNo,
				delegate(Engine.PopupLayer.EResult result, object obj)
			{
				if (result == Engine.PopupLayer.EResult.Yes)
				{
					ResponsePromise promise = rpc.User.link();
					promise.onSuccess = delegate(object data) { linkSuccess(data); };
				}
			}, null);
			layer.AdditionalCameras.Add(NGUIUtils.UiCam);
			Engine.LayerManager.Current.addLayer(layer);
		}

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
	}
}
