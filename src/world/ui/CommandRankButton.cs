/*
 * Drives the HUD command rank button: its level label, glow, "!" badge and charge-up effect. The
 * constructor finds the child objects and subscribes to WorldDispatcher events, and dispose
 * removes those handlers again. updateState picks badge or glow from the rank, upgrade permission,
 * next-rank rating scores, tutorial progress and a static upgrade-entered flag. When a rank update
 * finishes, a deferred callback plays the charge-up tween, hides it when the tween ends and
 * refreshes the label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using settings;
using utils;

namespace world.ui {
	public class CommandRankButton {
		/// <summary>
		/// Static, so it is shared by every instance; set on entering an upgrade and cleared on
		/// rank update, and while set it keeps the badge hidden.
		/// </summary>
		private static bool CR_UPGRADE_ENTERED = false;
		
		private UILabel m_level = null;	// The label containing the player level
		private Transform m_glow = null;
		private Transform m_chargeUp = null;
		private Transform m_badge = null;
		private UIPlayTween m_chargeTween = null;
		
		public CommandRankButton() {
			Transform button = UnityUtils.getTransform(NGUIUtils.HUD, "CommandRank Button");
			
			m_glow = UnityUtils.getTransform(button.gameObject, "Sprite Glow");
			m_glow.gameObject.SetActive(false);

			m_chargeUp = UnityUtils.getTransform(button.gameObject, "ChargeUp");
			m_badge = UnityUtils.getTransform(button.gameObject, "Notif");

			NGUIUtils.setLabel(m_badge.gameObject, "Label", "!");

			m_chargeTween = m_chargeUp.GetComponent<UIPlayTween>();
			
			Transform label_PlayerLevel = UnityUtils.getTransform(button.gameObject, "Label PlayerLevel");
			
			m_level = label_PlayerLevel.gameObject.GetComponent<UILabel>();

			// Runs once before the handlers are attached so the badge and glow match the current
			// state from the start.
			updateState();
			
			WorldDispatcher.instance.OnWorldUpdated += updateState;
			WorldDispatcher.instance.OnUpgradeCommandRankEntered += this.onCommandRankUpgradeEntered;
			WorldDispatcher.instance.OnCommandRankUpdated += this.onCommandRankUpdated;
			WorldDispatcher.instance.OnCommandRankUpdateFinished += this.playChargeUp;

			setLevel();
		}
		
		/// <summary>
		/// Static helper that writes the home player's rank into any parent's "Label PlayerLevel"
		/// label, with no button instance needed.
		/// </summary>
		public static void updatePlayerLevel(GameObject parent) {
			Transform playerLevel = UnityUtils.getTransform(parent, "Label PlayerLevel");
			UILabel lockedlabelLevel = (UILabel)playerLevel.gameObject.GetComponent<UILabel>();
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			lockedlabelLevel.text = player.CommandRank.ToString();
		}
		
		private void playChargeUp() {
			// The enable step is handed to ProcessManager with 1f as its first argument rather
			// than run at once.
			Engine.ProcessManager.instance.addCallback(1f, enableChargeUpEffect, null);
		}
		
		private void enableChargeUpEffect(System.Object data) {
			// dispose nulls m_chargeUp, so a callback still pending after disposal does nothing
			// here.
			if (m_chargeUp != null && m_chargeUp.gameObject != null) {
				m_chargeUp.gameObject.SetActive(true);
				m_chargeTween.Play(true);
				
				EventDelegate.Add(m_chargeTween.onFinished, disableChargeUpEffect);
			}
			
			// The label is refreshed together with the effect, so the new rank shows as the
			// charge-up plays.
			if (m_level != null) {
				setLevel();
			}
		}
		
		private void disableChargeUpEffect() {
			if (m_chargeUp != null && m_chargeUp.gameObject != null) {
				m_chargeUp.gameObject.SetActive(false);
			}
		}
		
		private void onCommandRankUpgradeEntered() {
			CR_UPGRADE_ENTERED = true;
			updateState();
		}
 		
		private void onCommandRankUpdated() {
			CR_UPGRADE_ENTERED = false;
			updateState();
		}
		
		private void updateState() {
			// Glow sprite
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			// E.g. rank 3 with CommandRankLock 10 gives 3 > 1 and 4 < 10, so true; rank 1 is
			// always false, and rank 9 with lock 10 fails because 10 < 10 is false.
			bool showNotif = player.CommandRank > 1 && player.CommandRank + 1 < Settings.CommandRankLock;
			
			if (!UpgradeRankController.allowPlayerToUpgradeCommandRank()) {
				showNotif = false;
			}
			else {
				BalanceSettings.calculateRankValues(player.CommandRank);	// Just to make sure things are calculated as they should
				RankRatingData data = new RankRatingData();
				// Any non-null failing score for the next rank hides the notification.
				List<CommandRankSettings.RatingScore> scores = BalanceSettings.getRankRating(player.CommandRank + 1, ref data);
				
				foreach (CommandRankSettings.RatingScore score in scores) {
					if (score != null && score.Fail) {
						showNotif = false;
						break;
					}
				}
			}
			
			// At rank 5 or above, or before tutorial step 22 is done, the badge carries the
			// notification and the glow stays off; otherwise, at rank 4 or below with step 22
			// done, the glow shows it and the badge is hidden.
			if (player.CommandRank > 4 || !player.TutorialData.isDone(22)) {
				// The badge changes only when its state differs from showNotif, or when it is
				// shown while an upgrade is entered.
				if (m_badge.gameObject.activeSelf != showNotif) {
					m_badge.gameObject.SetActive(showNotif && !CR_UPGRADE_ENTERED);
				}
				else if (m_badge.gameObject.activeSelf && CR_UPGRADE_ENTERED) {
					m_badge.gameObject.SetActive(false);
				}
				
				UnityUtils.setActive(m_glow, false);
			}
			else {
				UnityUtils.setActive(m_glow, showNotif);
				UnityUtils.setActive(m_badge, false);
			}
		}
		
		// Set the label text
		private void setLevel() {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			m_level.text = player.CommandRank.ToString();
		}
		
		/// <summary>
		/// Must be called when the button goes away; until then the dispatcher keeps calling these
		/// handlers on this instance.
		/// </summary>
		public void dispose() {
			m_level = null;
			m_glow = null;
			m_chargeUp = null;
			m_chargeTween = null;
			
			WorldDispatcher.instance.OnWorldUpdated -= updateState;
			WorldDispatcher.instance.OnCommandRankUpdated -= this.onCommandRankUpdated;
			WorldDispatcher.instance.OnUpgradeCommandRankEntered -= this.onCommandRankUpgradeEntered;
			WorldDispatcher.instance.OnCommandRankUpdateFinished -= this.playChargeUp;
		}
	}
}
