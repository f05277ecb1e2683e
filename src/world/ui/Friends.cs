/*
 * Join-screen tab listing the player's platform friends. init reports start, then getFriends
 * either asks the server to match the friend ids or shows the connect window with a message. The
 * connect button signs in, links the account when needed and tries getFriends again; failures
 * raise an error popup. onMatchSuccess turns each valid friend record into a FriendController,
 * whose row opens a player card when tapped, then reports completion.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Engine;
using net;
using Platform;
using UI;
using UnityEngine;
using settings;
using utils;
using Json = System.Collections.Generic.Dictionary<string, object>;

#endregion

namespace world.ui
{
	public class Friends : Recommended {
		private GameObject m_screen;
		private JoinScreen.OnEvent m_onComplete;
		/// <summary>
		/// Stops onConnect from starting sign-in again until a result or failure clears it.
		/// </summary>
		private bool m_waiting;
		public Friends(Join join, GameObject screen) : base(join) {
			m_screen = screen;
			m_waiting = false;
		}

		public override void init(JoinScreen.OnEvent onStart, JoinScreen.OnEvent onComplete) {
			m_onComplete = onComplete;
			onStart(true);
			getFriends();
		}

		/// <summary>
		/// Signed in with friends: the connect window is hidden and a match is requested. Signed in
		/// with no friends: a no-friends message shows. Signed out: the connect message and, when
		/// the manager allows it, the connect button.
		/// </summary>
		private void getFriends() {
			if(GameCenterManager.loggedIn || PlayGameServicesManager.loggedIn) {
				var friends = AllianceUtils.getFriends();
				if(friends.Count > 0) {
					show(false, false, null);
					// The request sends the friend count and ids; only its success is handled
					// here.
					var promise = rpc.PVP.match(friends.Count, friends.ToArray());
					promise.onSuccess = onMatchSuccess;
				} else {
					m_screen.SetActive(true);
					string locale = "ui:alliancefriends_connectedNoFriendsGoogleBody";
					show(true, false, locale);
				}
			} else {
				m_screen.SetActive(true);
				string locale = "ui:alliancefriends_connectGoogleBody";
				show(true, true, locale);
				var button = UnityUtils.getTransform(m_screen, "Button GameCenter");
				NGUIUtils.setLabel(button.gameObject, "Label", Localizer.lookup("ui", "settingsConnectToGameCenterButtonLabel"));
				NGUIUtils.setClick(m_screen, "Button GameCenter", onConnect);
				button.gameObject.SetActive(GameCenterManager.shouldShowLinkButton());

			}
		}

		private void onConnect() {
			if(!m_waiting) {
				m_waiting = true;
				GameCenterManager.init(onGameCenterComplete, onGameCenterFailure);
			}
		}

		/// <summary>
		/// An account that still needs linking after sign-in is linked through rpc before friends
		/// are fetched. Otherwise m_waiting is cleared and the fetch runs again at once.
		/// </summary>
		private void onGameCenterComplete() {
			if(GameCenterManager.shouldShowLinkButton()) {
				var promise = rpc.User.link();
				promise.onSuccess = onGameCenterLinkSuccess;
				promise.onFailure = onGameCenterLinkFailure;
			} else {
				m_waiting = false;
				getFriends();
			}
		}

		private void onGameCenterFailure(string message) {
			m_waiting = false;

			alert(message);
		}

		/// <summary>
		/// getFriends runs again only when the link data is accepted; otherwise the screen stays as
		/// it is.
		/// </summary>
		private void onGameCenterLinkSuccess(object data) {
			m_waiting = false;
			if(GameCenterManager.linkSuccess(data)) {
				getFriends();
			}
		}

		/// <summary>
		/// The failure code is not used; every link failure shows the same gPlayError notice.
		/// </summary>
		private void onGameCenterLinkFailure(int code) {
			string messageKey = "gPlayError";
			alert(Localizer.lookup("notices", messageKey));
			m_waiting = false;
		}

		void alert(string message, string header = null){
			var pop = new PopupLayer(message, PopupLayer.EType.Ok);
			pop.Header = header ?? Localizer.lookup("ui", "error");
			pop.Icon = "ic_DroneUnit";
			LayerManager.Current.addLayer(pop);
		}

		/// <summary>
		/// connect toggles the connect window, button toggles its connect button, and a non-null
		/// label is a full "table:key" locale id for the body text.
		/// </summary>
		void show(bool connect, bool button, string label) {
			var group = UnityUtils.getTransform(m_screen, "Connect Window");
			group.gameObject.SetActive(connect);
			var btn = UnityUtils.getTransform(group.gameObject, "Button GameCenter");
			btn.gameObject.SetActive(button);
			if(label != null) {
				NGUIUtils.setLabel(m_screen, "Label Body", Localizer.lookup(label));
			}
		}

		/// <summary>
		/// Adds a rating icon at size 70 and hides the member-count and type labels on each friend
		/// row.
		/// </summary>
		public override void initChild(Transform child) {
			base.initChild(child);
			var ratings = UnityUtils.getTransform(child.gameObject, "Sprite Ratings");
			Profile.addRatingIcon(ratings, 70f);

			var members = UnityUtils.getTransform(child.gameObject, "Label Members");
			members.gameObject.SetActive(false);

			var type = UnityUtils.getTransform(child.gameObject, "Label Type");
			type.gameObject.SetActive(false);
		}

		public override string Name {
			get {
				return "Alliance Friends";
			}
		}

		public override string ScrollName {
			get {
				return "Scroll View";
			}
		}

		/// <summary>
		/// Rebuilds the list from the reply's values, dropping records AllianceUtils.isFriendValid
		/// rejects. With none left the no-friends message shows, and completion is reported either
		/// way.
		/// </summary>
		private void onMatchSuccess(object data) {
			Controllers = new List<JoinScreen.Controller>();
			var friends = data as Json;
			foreach(var pair in friends) {
				var member = pair.Value as Json;
				if(AllianceUtils.isFriendValid(member)) {
				Controllers.Add(new FriendController(member, this));	
				}
			}

			if(Controllers.Count == 0) {
				show(true, false, "ui:alliancefriends_none");
			}

			m_onComplete(true);
		}

		private class FriendController : JoinScreen.Controller {
			Json m_data;
			GameObject m_badge;
			Transform m_parent;
			public FriendController(Json data, JoinScreen join) : base(join) {
				m_data = data;
			}

			public override void init(Transform parent, int index) {
				base.init(parent, index);
				m_parent = parent;
				AllianceUtils.setupAllianceMember(parent.gameObject, index, m_data);
			}

			public override void dispose() {
				disposeBadge();
				m_join = null;
				base.dispose();
			}

			private void disposeBadge() {
				if(m_badge != null) {
					UnityEngine.Object.Destroy(m_badge);
					m_badge = null;
				}
			}

			/// <summary>
			/// Opens a player card beside the row's ratings label, built from the record's "a_id",
			/// "cr", "id" and "name" fields read with the getPossible helpers.
			/// </summary>
			protected override void onClick() {
				var parent = UnityUtils.getTransform(m_parent.gameObject, "Label Ratings").gameObject;
                var info = new UI.PlayerInfo {
                    AllianceId = SettingsReader.getPossibleString(m_data, "a_id"),
                    CommandRank = SettingsReader.getPossibleInt(m_data, "cr"),
                    PlayerId = SettingsReader.getPossibleInt(m_data, "id"),
                    PlayerName = SettingsReader.getPossibleString(m_data, "name")
                };
                PlayerCardController.Create(parent, info, PlayerCardController.AnchorPosition.Left, PlayerCardController.ArrowPosition.Right);
			}
		}
	}
}
