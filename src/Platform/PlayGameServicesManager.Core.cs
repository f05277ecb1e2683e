using System.Collections.Generic;
using UnityEngine;
using net;
using world;
using utils;

namespace Platform
{
	public partial class PlayGameServicesManager
	{
		/// <summary>
		/// Linked when the signed-in player's id is the one the server keeps for this user.
		/// </summary>
		public static bool linked { get { return loggedIn && !string.IsNullOrEmpty(id) && CYTATEC.instance.getPlayGameServicesId() == id; } }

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
		/// Offered when the session named another game account on this Play Games account: not
		/// this player, not an id the player chose to ignore, and only after the tutorial's
		/// prompt step.
		/// </summary>
		public static bool shouldShowOverwritePrompt(Player player)
		{
			if (string.IsNullOrEmpty(s_promptUserId) && string.IsNullOrEmpty(s_promptUserName)) return false;

			if (s_promptUserId == CYTATEC.instance.getUserId().ToString()) return false;

			if (PlayerPrefs.HasKey(PREF_GPGS_IGNORE_ID) && PlayerPrefs.GetString(PREF_GPGS_IGNORE_ID) == s_promptUserId) return false;

			if (!player.TutorialData.isDone(TutorialData.Steps.ADD_PROMPT)) return false;

			return true;
		}

		/// <summary>
		/// Asks whether to load the other game account on this Play Games account. No keeps this
		/// one and ignores that account from now on; Yes signs out of this one, the next session
		/// loads the other. onPopupClosed runs either way.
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
