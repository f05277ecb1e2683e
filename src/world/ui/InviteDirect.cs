/*
 * Alliance invite tab. The player types a name, and onInvite shows either a banner when the name
 * is empty or a yes/no popup with an editable invite message. Confirming sends the name and
 * message through the player's alliance invite call. Success restarts the controller; failure goes
 * to JoinFlowHelper with the name filled in.
 */
#region Using Statements
using System.Collections.Generic;
using Engine;
using UI;
using UnityEngine;
using settings;
using utils;
#endregion

namespace world.ui
{
	public class InviteDirect : BaseScreen {
		UIInput m_input;
		/// <summary>
		/// Message sent with the invite. It starts as the localized default, so that text is still
		/// sent when the player never edits the popup.
		/// </summary>
		private string m_inputText;

		public InviteDirect(Transform parent, AllianceScreenController controller) : base(parent, controller) {
		}

		protected override GameObject CreateScreen() {
			return NGUIUtils.Create("UI/Game/Alliance Invite");
		}

		public override void initScreen() {
			base.initScreen();

			NGUIUtils.setLabel(m_screen, "Label Title", Localizer.lookup("alliances", "invite_tab_header", null));
			var label = UnityUtils.getTransform(m_screen, "Label Name");
			m_input = label.GetComponent<UIInput>();
			m_input.defaultText = Localizer.lookup("alliances", "invite_tab_textField", null);
			NGUIUtils.setClick(m_screen, "Button", onInvite);
			var button = UnityUtils.getTransform(m_screen, "Button");
			NGUIUtils.setLabel(button.gameObject, "Label", Localizer.lookup("ui", "playercard_invite", null));
			button = UnityUtils.getTransform(button.gameObject, "Label Subheader");
			button.gameObject.SetActive(false);
		}

		void onInvite() {
			PopupLayer pop;
			if(string.IsNullOrEmpty(m_input.value)){
				pop = new BannerLayer(Localizer.lookup("alliances", "create_emptyNameHeader", null), null, null);
			} else {
				pop = new PopupLayer(null, PopupLayer.EType.YesNo, onInvitePlayer);
				pop.Header = Localizer.lookup("notices", "invite_player_header", null);
				var info = world.alliance.Alliance.PlayerAlliance.Info;
				var find = new Dictionary<string, string>{
					{"invited", m_input.value},
					{"alliance", info.Name}
				};
				// The default message fills in the typed name as "invited" and the player's
				// alliance name as "alliance".
				m_inputText = pop.InputStartText = Localizer.lookup("notices", "alliance_invite_default_text", find);
				pop.OnTextInput = onTextInput;
				pop.Insert = setInsignia;
			}
			pop.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(pop);
		}

		void onTextInput(string inputText){
			m_inputText = inputText;
		}

		private void onInvitePlayer(PopupLayer.EResult result, object data) {
			
			// Only Yes, with the player still in an alliance, sends the invite; any other answer
			// does nothing.
			if(result == PopupLayer.EResult.Yes && world.alliance.Alliance.PlayerAlliance != null) {
				world.alliance.Alliance.PlayerAlliance.invite(0, m_input.value, m_inputText, onInviteResult);
			}
		}

		private void setInsignia(Transform trans) {
			AllianceBadge.CreateForPopup(trans, world.alliance.Alliance.PlayerAlliance.Info.Insignia);
		}

		/// <summary>
		/// Failure details go to JoinFlowHelper, which fills "name" in its messages with the typed
		/// name.
		/// </summary>
		void onInviteResult(world.alliance.AllianceResult result) {
			if(result.isOK()){
				m_controller.restart();
			} else {
				var find = new Dictionary<string, string>{
					{"name", m_input.value}
				};
				UI.JoinFlowHelper.onJoinResult(result, null, find);
			}
		}
	}
}
