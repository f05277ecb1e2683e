/*
 * Shows one tutorial text panel and waits until the player taps, clicks or presses back to dismiss
 * it. Every instance shares one static TutorialScreenController, so consecutive ShowText steps can
 * reuse a panel instead of rebuilding it. init configures the panel from m_data and takes over the
 * back-button handler. update counts down a no-input delay, then finishes on a released press or a
 * back click. closeScreen restores the previous back handler and closes the shared panel unless
 * use() has marked it for reuse.
 */
using System.Collections.Generic;

using Engine;

using world.tutorial;

using settings;

using UnityEngine;

namespace tutorial {

	public class ShowText : Action {
		
		/// <summary>
		/// Shared by all instances; it stays alive across steps whenever closeScreen skips closing
		/// it.
		/// </summary>
		private static TutorialScreenController m_controller = null;

		/// <summary>
		/// The back handler that was active before this step, restored by closeScreen.
		/// </summary>
		private ProcessManager.Callback m_onBackFurther = null;

		private string m_text = null;
		/// <summary>
		/// Seconds left before input can dismiss the text; it goes negative once the delay has
		/// passed.
		/// </summary>
		private float m_noInputTimeout = 0;
		private bool m_persist = false;
		private bool m_inputDown = false;

		private bool m_used = false;
		private bool m_additionalOnly = false;

		private bool m_hideHud=false;

		private bool m_backClicked=false;


/*******************************************/

		public ShowText(Dictionary<string, object> data) : base(data) {}

		/// <summary>
		/// closeScreen runs first, so a panel left from an earlier step is closed unless it was
		/// marked for reuse.
		/// </summary>
		public override void init() {
			base.init();
			closeScreen();	

			m_text = getText();
			m_persist = SettingsReader.getPossibleBool(m_data, "Persist");
			bool large = SettingsReader.getPossibleBool(m_data, "Large");
			bool background = SettingsReader.getPossibleBool(m_data, "Background");
			bool transparent = SettingsReader.getPossibleBool(m_data, "Transparent");
			float offset = SettingsReader.getPossibleFloat(m_data, "Offset");
			string anchor = SettingsReader.getPossibleString(m_data, "Anchor");
			m_hideHud = SettingsReader.getPossibleBool(m_data, "HideHud");
			bool blockTouch = SettingsReader.getPossibleBool(m_data, "BlockTouch");
			m_noInputTimeout = ClientSettings.TutorialTextSkipDelay;
			// A missing or zero NoInputTimeout keeps the default from ClientSettings.
			var noInputTimeoutOverride = SettingsReader.getPossibleFloat(m_data, "NoInputTimeout");
			if (noInputTimeoutOverride != 0) {
				m_noInputTimeout = noInputTimeoutOverride;
			}
			m_inputDown = false;
			
			if (m_controller != null) {
				// A panel destroyed or closed elsewhere cannot be reused, so it is logged and a
				// new one is created below.
				if (m_controller.gameObject == null || m_controller.Closed) {
					Logger.Crash("Invalid ShowText controller closed="+m_controller.Closed);
					m_controller = null;
				}
			}

			if (m_controller == null) {
				string[] additionalCameras = SettingsReader.getPossibleStringArray(m_data, "AdditionalCameras");
				m_controller = TutorialScreenController.Create(background, false, m_text, anchor, Vector3.zero, null);
				m_controller.AdditionalCameras = additionalCameras;
			} else {
				if (blockTouch) {
					m_controller.Transparent = true;
				}
				
				m_controller.init(background, false, m_text, anchor, Vector3.zero, null);
			}

			// BlockTouch overrides the Transparent setting and forces a background onto the panel.
			if (blockTouch) {
				m_controller.Background = true;
				m_controller.Transparent = true;
			} else {
				m_controller.Transparent = transparent;
			}

			m_controller.AdditionalCamerasOnly = SettingsReader.getPossibleBool(m_data, "AdditionalCamerasOnly");

			m_controller.NoTap = true;

			m_controller.Large = large;

			// Offset shifts the panel vertically in local space, for example 50 raises it by 50
			// units.
			if (offset != 0) {
				Vector3 pos = m_controller.gameObject.transform.localPosition;
				pos.y += offset;
				m_controller.gameObject.transform.localPosition = pos;
			}

			if(m_hideHud){
				UI.UIDispatcher.Instance.showHud(false);
			}

			// A persistent panel keeps the existing back handler, and closeScreen leaves it
			// untouched as well.
			if (!m_persist) {
				m_onBackFurther = ProcessManager.setOnBack(onBackButton);
			}

		}

		protected virtual string getText() {
			string id = SettingsReader.getPossibleString(m_data, "Text");
			return Localizer.lookup(id, null);
		}

		public override void deinit() {
			base.deinit();
			// A persistent panel and the hidden HUD both stay as they are after the step ends.
			if (!m_persist) {
				closeScreen();
				if(m_hideHud){
					UI.UIDispatcher.Instance.showHud(true);
				}
			}
		}

		public override void dispose() {
			base.dispose();
			closeScreen();
		}

		public override bool update(float time) {
			// A persistent panel finishes at once and leaves the text on screen.
			if (m_persist) {
				m_used = false;
				return true;
			}

			if (world.ui.ObjectTemplateInfoLayer.ACTIVE) {
				m_used = false;
				return true;
			}

			// Captured before the decrement, so the highlight fires only on the frame the delay
			// runs out. For example, with 1.0 and frames of 0.6, it fires on the second frame.
			bool noInputTimeoutMet = m_noInputTimeout > 0;
			m_noInputTimeout -= time;
			if (m_noInputTimeout <= 0) {
				if (noInputTimeoutMet && m_controller != null) {
					m_controller.activateHighlight();
				}
				var inputDown = (Input.touchCount > 0) || Input.GetMouseButton(0) || ProcessManager.IsBackButtonPressed();
				if (inputDown) {
					m_inputDown = true;
				} else {
					// The step completes on the release after a press, not on the press itself.
					if (m_inputDown || m_backClicked) {
						m_used = false;
						return true;
					}
				}
			}
			base.update(time);
			return false;
		}

		public override bool use(Action other) {
			// Marking both steps as used stops either closeScreen from closing the shared panel,
			// so the next step's init reuses it.
			if (other is ShowText) {
				m_used = true;
				(other as ShowText).m_used=true;
				return true;
			} else {
				return base.use(other);
			}
		}

		private void closeScreen() {
			if (m_controller != null) {
				if (!m_persist) {
					ProcessManager.setOnBack(m_onBackFurther);
					m_onBackFurther = null;
				}
				
				Engine.audio.AudioManager.Instance.queue("closeWhartonPopup", 0);
				if (!m_used) {
					m_controller.close();
					m_controller=null;
				}
			}
		}

		private void onBackButton(object data) {
			// Back presses during the delay are ignored.
			if (m_noInputTimeout <= 0) {
				m_backClicked = true;
			}
		}
	}
}
