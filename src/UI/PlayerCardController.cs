/*
 * Shows a context menu (player card) beside a clicked player or chat entry, with action buttons
 * chosen from the target's replay data, chat handle, alliance membership and the ranks of both
 * players. The static Create closes any open card, drops unwanted clicks, builds the menu prefab
 * and attaches a controller holding the target info. Unity then calls Start, which reads layout
 * values, fills the table by reusing or copying its template buttons, sizes and places the pane,
 * and listens for the dispatcher's close event. At most one card is held at a time, in a static
 * field that close() destroys and clears. Button callbacks open popups or banners, call alliance,
 * chat or combat code, and close the card.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using net;
using Engine;
using UnityEngine;
using utils;
using combat;
using combat.replay;

namespace UI
{
	public class PlayerCardController : MonoBehaviour
	{
		/// <summary>
		/// The open card. Create replaces it through close(), and close() destroys it and sets this
		/// back to null.
		/// </summary>
		private static PlayerCardController m_controller;
        /// <summary>
        /// Read only when the view alliance button is built. AllianceDetailScreen hides that
        /// button. Unity runs Start after Create returns, so a caller can set this right after
        /// Create.
        /// </summary>
        public Context CurrentContext { get; set; }
		public enum AnchorPosition {Left, Right, Center}
		public enum ArrowPosition {Left, Right}
        public enum Context { Any, AllianceDetailScreen }

		protected Transform m_table;
		protected Transform m_pane;
		private GameObject m_anchorParent;
        private PlayerInfo m_playerInfo;
		/// <summary>
		/// Half of the UIRoot active height, rounded up, set in initUI. updatePosition uses it to
		/// keep the card on screen vertically.
		/// </summary>
		private float m_screenHeightHalf;
		private	ArrowPosition 	m_arrowPosition;
		private AnchorPosition 	m_anchorDirection;
		private	string			m_inputText;
		/// <summary>
		/// Normal and disabled sprite names taken from the first template button in initUI.
		/// setButtonValidColor swaps between them.
		/// </summary>
		private string				m_buttonActiveState,
									m_buttonDisabledState;
		/// <summary>
		/// Buttons labelled or copied so far. Start closes the card when this is still zero.
		/// </summary>
		private int 				m_buttonsAdded;
		
		/// <summary>
		/// Returns null when the click is dropped. Any open card is closed first, so a second click
		/// on the same target only dismisses the card. For example, with a card open for player 42
		/// from a non-chat source, clicking 42 again closes it, and the check on old.PlayerId stops
		/// it from reopening.
		/// </summary>
		public static PlayerCardController Create(GameObject anchorParent, PlayerInfo playerInfo, AnchorPosition anchorDirection, ArrowPosition arrowPosition)
		{
			// The previous card's info is kept only to compare it with the new click below.
			PlayerInfo old = close();
			
			// No need for playercard when clicking yourself
			if (playerInfo.PlayerId == CYTATEC.instance.getUserId()) return null;

			// Early out if either the clicked replay or the player is of no value
			if (playerInfo.ReplayData == null && playerInfo.PlayerId <= 9999) return null;
			
			// A chat click is matched on its message, and any other click on the player id, so a
			// different message from the same player still opens a card.
			if (old != null)
			{
				// Is this the same player clicking the same chat node? Dont open.
				if (playerInfo.Message != null && old.Message == playerInfo.Message) return null;
				// Is this the same player? Dont open.
				if (playerInfo.Message == null && old.PlayerId == playerInfo.PlayerId) return null;
			}

			GameObject go = NGUIUtils.Create("UI/Game/Alliance Context Menu", 1);

            m_controller = go.AddComponent<PlayerCardController>();
            
			// These fields must be set here, because Start reads them later to pick and place the
			// buttons.
			m_controller.m_playerInfo = playerInfo;
			m_controller.m_anchorParent = anchorParent;
			m_controller.m_anchorDirection = anchorDirection;
			m_controller.m_arrowPosition = arrowPosition;

			return m_controller;
		}
		
		/// <summary>
		/// Sets the pane height from the last table child's height plus the table's vertical
		/// padding, times the number of children, minus 25. Example: height 60, padding 4 and 5
		/// children give 320 - 25 = 295.
		/// </summary>
		private void adjustPanelSize()
		{
			m_pane = UnityUtils.getTransform(gameObject, "Pane");
			UIWidget wPane = m_pane.GetComponent<UIWidget>();

			UITable table = UnityUtils.getTransform(gameObject, "Table").GetComponent<UITable>();
			UIWidget btn = getTableButton().GetComponent<UIWidget>();
			
			float height = (btn.height + table.padding.y) * table.transform.childCount;

			wPane.height = Mathf.CeilToInt(height - 25f);
		}
		
		/// <summary>
		/// Moves the card next to its anchor, using bounds relative to the UI camera. The
		/// horizontal offset is half of both widths added together, so the edges meet. Example:
		/// anchor width 100 and card width 200 give offsetX 150, so Right puts the card's centre
		/// 150 right of the anchor's centre.
		/// </summary>
		private void updatePosition()
		{
			// The anchor may be null or already destroyed, and then the card stays where the
			// prefab placed it.
			if (m_anchorParent == null) return;
			
			Bounds boundsAnchorParent = NGUIMath.CalculateRelativeWidgetBounds(UICamera.currentCamera.transform, m_anchorParent.transform);
			Bounds boundsPlayerCard = NGUIMath.CalculateRelativeWidgetBounds(UICamera.currentCamera.transform, m_pane);

			float x = boundsAnchorParent.center.x - boundsPlayerCard.center.x;
			float y = boundsAnchorParent.center.y - boundsPlayerCard.center.y;
			float offsetX = (boundsAnchorParent.size.x + boundsPlayerCard.size.x) / 2; 
			Vector3 tempPosition = transform.localPosition;
			switch(m_anchorDirection)
			{
				case AnchorPosition.Left:
					tempPosition.x += x - offsetX;
					break;
				case AnchorPosition.Right:
					tempPosition.x += x + offsetX;
					break;
				case AnchorPosition.Center:
					tempPosition.x += x;
					break;
			}	

			float offsetY = 0f;	
			// The card's centre must stay within half its own height of the screen edges. Example:
			// half height 384 and card height 200 give the range -284 to 284.
			float yBottom = -m_screenHeightHalf + boundsPlayerCard.size.y * 0.5f;
			float yTop = m_screenHeightHalf - boundsPlayerCard.size.y * 0.5f;
			// offsetY is how far the clamp moves the card. It is passed to the arrow with its sign
			// flipped, so the arrow keeps pointing at the anchor. Example: y 300 against yTop 284
			// gives offsetY -16 and arrow y +16.
			if (y < yBottom)
			{
				offsetY = yBottom - y; 
			} 
			else if (y > yTop)
			{
				offsetY = yTop - y;
			}
			
			tempPosition.y += Mathf.Clamp(y, yBottom, yTop);
			
			transform.localPosition = tempPosition;

			initArrows(-offsetY);
		}
		
		/// <summary>
		/// Shows only the arrow for m_arrowPosition and sets its local y to yOffset. The enum has
		/// two values, so exactly one arrow is active.
		/// </summary>
		private void initArrows(float yOffset)
		{
			Transform arrowLeft = UnityUtils.getTransform(gameObject, "Arrow Left");
			Transform arrowRight = UnityUtils.getTransform(gameObject, "Arrow Right");	

			arrowLeft.gameObject.SetActive(m_arrowPosition == ArrowPosition.Left);
			arrowRight.gameObject.SetActive(m_arrowPosition == ArrowPosition.Right);
			
			Transform arrow = arrowLeft.gameObject.activeSelf ? arrowLeft : arrowRight;
			Vector3 tempPosition = arrow.localPosition;
			tempPosition.y = yOffset;
			arrow.localPosition = tempPosition;
		}
		
		/// <summary>
		/// initUI must run first, because it sets m_table and the sprite names that every button
		/// step uses. adjustPanelSize must come after the buttons, because it counts the table
		/// children.
		/// </summary>
		public void Start()
		{
			initUI();
			initButtons();

			// With no buttons, close() destroys this card and no event handler is added.
			if (m_buttonsAdded == 0)
			{
				close();
				return;
			}

			adjustPanelSize();
			updatePosition();

			//This sneaky system won't properly update reactively so we toggle it for now.
			gameObject.SetActive(false);
			gameObject.SetActive(true);
			
			// Lets other UI close the card. OnDestroy removes the handler again.
			UIDispatcher.Instance.OnPlayerCardClose += onPlayerCardClose;
		}

		/// <summary>
		/// Ignores ids of zero or less. It clears all layers, leaves the world and the meta map,
		/// and flags a restart when already in visit mode. It then sets the combat target and loads
		/// the visit scene.
		/// </summary>
		public static void visitPlayer(int playerId)
	    {
		    if (playerId > 0)
		    {
		    	LayerManager.Current.removeAll();
		    	world.WorldDispatcher.leaveWorld();
		    	metaMap.MetaMapDispatcher.leave();
		    	
				if (CombatState.Mode == CombatState.EMode.Visit)
					CombatState.Restarting = true;
		    	
		    	CombatState.TargetUserId = playerId;
		    	CombatState.Type = CombatState.EType.Default;
		    	
		    	world.LoadSceneInstance.LoadScene(world.LoadSceneInstance.ESceneType.Visit);
		    }
	    }
		
		private void OnDestroy()
		{
			UIDispatcher.Instance.OnPlayerCardClose -= onPlayerCardClose;
		}
		
		/// <summary>
		/// A card for a replay gets only the replay button. Other cards run alliance, mute, visit
		/// and reply in that order, which fixes where the copies land. The table is then marked to
		/// reposition its children.
		/// </summary>
		protected void initButtons()
		{
			if (m_playerInfo.ReplayData != null)
				initReplay();
			else
			{
				initAlliance();
				initChatMute();
				initVisit();
				initReply();
			}

			UITable table = m_table.GetComponent<UITable>();
			table.repositionNow = true;
		}

		/// <summary>
		/// Relabels the last template button instead of copying it, so it is counted by hand.
		/// </summary>
		protected void initReplay()
		{
			if (m_playerInfo.ReplayData != null)
			{
				m_buttonsAdded ++;
				GameObject button = getTableButton();
				NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_replay"));
				NGUIUtils.setClick(button, onReplay);
			}
		}

		/// <summary>
		/// Only for chat senders. The copy is moved to the first sibling position, ahead of the
		/// other children.
		/// </summary>
		protected void initReply()
		{
			if (string.IsNullOrEmpty(m_playerInfo.ChatJid)) return;

			GameObject button = createNewTableButton();
			NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_reply"));
			NGUIUtils.setClick(button, onReply);
			button.transform.SetAsFirstSibling();
		}
		
		/// <summary>
		/// Adds ping only when the target has the local player's alliance id. It is disabled when
		/// the target is not in the member list, or when the cooldown end stored by onPing under
		/// "ping.cooldown.&lt;id&gt;" is later than the server time.
		/// </summary>
		protected void initPing()
		{
			if (m_playerInfo.PlayerId == CYTATEC.instance.getUserId())
				return;

			if (string.IsNullOrEmpty(m_playerInfo.AllianceId))
				return;

			if (world.alliance.Alliance.PlayerAlliance.Info.Id == m_playerInfo.AllianceId)
			{
				GameObject button = createNewTableButton();
				NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_ping"));
				NGUIUtils.setClick(button, onPing);

				if (!world.alliance.Alliance.PlayerAlliance.isMember(m_playerInfo.PlayerId))
				{
					button.GetComponent<UIButton>().isEnabled = false;
				}
				else
				{
					string pref = "ping.cooldown." + m_playerInfo.PlayerId;
					if (PlayerPrefs.HasKey(pref) && long.Parse(PlayerPrefs.GetString(pref)) > TimeUtils.getServerTime())
					{
						button.GetComponent<UIButton>().isEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Reuses the template at child index 1. When the player is already visiting this target,
		/// the button is removed with DestroyImmediate, because a plain Destroy waits until the end
		/// of the frame and the child count in adjustPanelSize would still include it.
		/// </summary>
		protected void initVisit()
		{
			if (CombatState.instance != null && CombatState.Mode == CombatState.EMode.Visit && CombatState.TargetUserId == m_playerInfo.PlayerId)
			{
				GameObject button = getTableButton(true);
				UnityEngine.Object.DestroyImmediate(button);
			}
			else
			{
				m_buttonsAdded ++;
				GameObject button = getTableButton(true);
				NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_visit"));
				NGUIUtils.setClick(button, onVisit);
			}
		}
		
		/// <summary>
		/// Branches on the local player's home alliance. With none, only a view alliance button can
		/// appear. Otherwise it adds test defence and ping, then promote/demote when the player
		/// holds "promote" (that path also covers view and invite), or view/invite without it, and
		/// kick when the player holds "kick".
		/// </summary>
		protected void initAlliance()
		{
			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);	
			
			if (string.IsNullOrEmpty(player.Alliance))
			{
				addButtonsForMeNotBeeingInAlliance();
			}
			else
			{
				addTestDefences(player);
				initPing();

				if (hasAllianceRight("promote"))
				{
					addPromoteDemote(player);
				}
				else
				{
					addButtonsForMeBeeingInAlliance(player);
				}
				
				if (hasAllianceRight("kick"))
				{
					addKick(player);
				}
			}
		}

		protected void initChatMute()
		{
			if (string.IsNullOrEmpty(m_playerInfo.ChatJid)) return;
			
			addMuteButton();
		}	

		/// <summary>
		/// Template sprite names stay null when child 1 or its UIButton is missing.
		/// </summary>
		private void initUI()
		{
			UIRoot ui = GameObject.FindObjectOfType<UIRoot>();
			m_screenHeightHalf = Mathf.Ceil(ui.activeHeight * 0.5f);
			
			m_table = UnityUtils.getTransform(gameObject, "Table");
			
			GameObject btn = getTableButton(true);
			if (btn == null)	return;
			
			UIButton btnComp = btn.GetComponent<UIButton>();
			if (btnComp == null)	return;
			
			m_buttonActiveState = btnComp.normalSprite;
			m_buttonDisabledState = btnComp.disabledSprite;
		}

		/// <summary>
		/// With first set, it returns child index 1 and needs at least two children. Otherwise it
		/// returns the last child.
		/// </summary>
		private GameObject getTableButton(bool first = false)
		{
			return m_table.GetChild(first ? 1 : m_table.childCount - 1).gameObject;
		}

		/// <summary>
		/// Counts the button and copies a template. The normal sprite is reset to the active one,
		/// so the copy starts with the valid look whatever its source showed.
		/// </summary>
		private GameObject createNewTableButton(bool first = false)
        {
			m_buttonsAdded ++;
			GameObject button = getTableButton(first);
			GameObject newButton = UnityUtils.copy(button);
			setButtonValidColor(newButton, true);
			return newButton;
		}

		private void addButtonsForMeNotBeeingInAlliance()
		{
			addViewAllianceButton();
		}
		
		private void addViewAllianceButton()
		{
			if (string.IsNullOrEmpty(m_playerInfo.AllianceId)) return;
			if (CurrentContext == Context.AllianceDetailScreen) return;
			
			GameObject button = createNewTableButton();
			NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_view_alliance"));
			NGUIUtils.setClick(button, onViewAlliance);
		}
		
		/// <summary>
		/// Returns false when the local player has no loaded alliance. Otherwise it checks the
		/// local user's own rights.
		/// </summary>
		private bool hasAllianceRight(string right)
		{
			if (world.alliance.Alliance.PlayerAlliance == null) return false;
			int userId = CYTATEC.instance.getUserId();
			return world.alliance.Alliance.PlayerAlliance.memberHasRight(userId, right);
		}

		/// <summary>
		/// Only for another player in the same alliance, and only while the client setting does not
		/// turn this test off.
		/// </summary>
		private void addTestDefences(world.Player player)
		{
			if ((player.Alliance.Equals(m_playerInfo.AllianceId) && m_playerInfo.PlayerId != CYTATEC.instance.getUserId ())
				&& !settings.ClientSettings.DisableAllianceTestDefense)
            {
				GameObject button = createNewTableButton();
				NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_test_defence"));
				NGUIUtils.setClick(button, onTestAllianceBuddyDefence);
			}
		}
		
		/// <summary>
		/// A target with no alliance gets invite, and a target in another alliance gets view. In
		/// the same alliance, promote needs the actor to strictly outrank the target, and demote
		/// also needs the target above member. Example: an actor two ranks above a member sees
		/// promote only.
		/// </summary>
		private void addPromoteDemote(world.Player player)
		{
			if (!string.IsNullOrEmpty(m_playerInfo.AllianceId))
			{
				world.alliance.AllianceRank actorsRank = world.alliance.Alliance.PlayerAlliance.getRankForMember(CYTATEC.instance.getUserId());
				world.alliance.AllianceRank playersRank = world.alliance.Alliance.PlayerAlliance.getRankForMember(m_playerInfo.PlayerId);

				if ((player.Alliance.Equals(m_playerInfo.AllianceId) && m_playerInfo.PlayerId != CYTATEC.instance.getUserId()))
				{
					if (actorsRank > playersRank)
					{
						GameObject button = createNewTableButton();
						NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_promote"));
						NGUIUtils.setClick(button, onPromoteAllianceMember);
					}
					if (playersRank > world.alliance.AllianceRank.member && actorsRank > playersRank)
					{
						GameObject button = createNewTableButton();
						NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_demote"));
						NGUIUtils.setClick(button, onDemoteAllianceMember);
					}
				}
				else
				{
					addViewAllianceButton();
				}
			}
			else
			{
				addInviteButton();
			}
		}
		
		/// <summary>
		/// Does nothing unless both the Primary and Secondary children exist. Otherwise it shows
		/// exactly one of them.
		/// </summary>
		private void setButtonColor(GameObject button, bool secondaryColor)
		{
			Transform tr1 = UnityUtils.getTransform(button, "Primary");
			Transform tr2 = UnityUtils.getTransform(button, "Secondary");
			
			if (tr1 != null && tr2 != null)
			{
				tr1.gameObject.SetActive(!secondaryColor);
				tr2.gameObject.SetActive(secondaryColor);
			}
		}
		
		/// <summary>
		/// Changes only the normal sprite. The click handler is set apart from this, so a button
		/// with the disabled look can still respond.
		/// </summary>
		private void setButtonValidColor(GameObject button, bool isValid)
		{
			UIButton btnComp = button.GetComponent<UIButton>();
			if (btnComp == null)	return;

			btnComp.normalSprite = isValid ? m_buttonActiveState : m_buttonDisabledState;
		}
		
		/// <summary>
		/// Kick needs the target in the player's alliance member list, under the same alliance id,
		/// not the local user, and strictly outranked by the actor. Equal ranks return early.
		/// </summary>
		private void addKick(world.Player player)
		{
			if (string.IsNullOrEmpty(m_playerInfo.AllianceId)) return;
			if (!world.alliance.Alliance.PlayerAlliance.isMember(m_playerInfo.PlayerId)) return;

			if (player.Alliance.Equals(m_playerInfo.AllianceId) && m_playerInfo.PlayerId != CYTATEC.instance.getUserId())
            {
				world.alliance.AllianceRank actorsRank = world.alliance.Alliance.PlayerAlliance.getRankForMember(CYTATEC.instance.getUserId());
				world.alliance.AllianceRank playersRank = world.alliance.Alliance.PlayerAlliance.getRankForMember(m_playerInfo.PlayerId);
			
				if (actorsRank <= playersRank) return;
				
				GameObject button = createNewTableButton();	
				setButtonColor(button, true);

				NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_kick"));
				NGUIUtils.setClick(button, onKickAllianceMember);
			}
		}

		/// <summary>
		/// Adds view alliance for a target in another alliance and invite for a target with none.
		/// Members of the same alliance get neither here.
		/// </summary>
		private void addButtonsForMeBeeingInAlliance(world.Player player)
		{
			if (!string.IsNullOrEmpty(m_playerInfo.AllianceId))
			{
				if (!player.Alliance.Equals(m_playerInfo.AllianceId))
				{
					addViewAllianceButton();
				}
			}
			else
			{
				addInviteButton();
			}
		}

		/// <summary>
		/// When the player holds the invite right, the button is always added. If canInvite fails,
		/// it gets the disabled sprite, and a click shows the error banner for result.Error instead
		/// of inviting.
		/// </summary>
		private void addInviteButton()
		{
			int userId = CYTATEC.instance.getUserId();
			if (!world.alliance.Alliance.PlayerAlliance.memberHasRight(userId, "invite")) return;

			world.alliance.AllianceResult result = world.alliance.Alliance.PlayerAlliance.canInvite(m_playerInfo.PlayerId);
			GameObject button = createNewTableButton();
			NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "playercard_invite"));

			if (result.isOK())
			{
				NGUIUtils.setClick(button, onInvite);
			}
			else
			{
				setButtonValidColor(button, false);
				NGUIUtils.setClick(button, () => {showAllianceError(result.Error);});
			}
		}
		
		/// <summary>
		/// An already muted sender gets the disabled sprite and no click handler, so the button
		/// does nothing.
		/// </summary>
		private void addMuteButton()
		{
			GameObject button = createNewTableButton(true);
			setButtonColor(button, false);
			NGUIUtils.setLabel(button, "Label", Localizer.lookup("ui", "chat_mute"));

			if (daltezo.chat.ChatController.Instance.IsMuted(m_playerInfo.ChatJid))
			{
				setButtonValidColor(button, false);
			}
			else
			{
				NGUIUtils.setClick(button, onMute);
			}
		}
		
		//Button callbacks
		private void onReplay()
		{
            Replay.play(m_playerInfo.ReplayData.ToString(), -1, "ch");
			onPlayerCardClose();
		}

		private void onReply()
		{
			UIDispatcher.playerCardReply(m_playerInfo);
			onPlayerCardClose();
		}
		
		/// <summary>
		/// Closes the card at once. The callback captures only the local pref key, so it still
		/// works after the card is destroyed. A positive cooldown stores server time plus cooldown
		/// (for example T + 3600) for initPing to check. A negative one shows a failure banner, and
		/// zero shows nothing.
		/// </summary>
		private void onPing()
		{
			string pref = "ping.cooldown." + m_playerInfo.PlayerId;

			rpc.Alliance.ping(m_playerInfo.PlayerId).onSuccess = (data) => {
				if (data is Dictionary<string, object>)
				{
					Dictionary<string, object> response = data as Dictionary<string, object>;

					int cooldown = int.Parse(response["cooldown"].ToString());
					if (cooldown > 0)
					{
						long cooldownTime = cooldown + TimeUtils.getServerTime();
						string value = cooldownTime.ToString();
						PlayerPrefs.SetString(pref, value);

						BannerLayer notice = new BannerLayer(Localizer.lookup("notices", "alliance_ping_sent_body"));
						notice.Header = Localizer.lookup("notices", "alliance_ping_sent_header");
						notice.AdditionalCameras = new List<Camera>(){NGUIUtils.UiCam};
						LayerManager.Current.addLayer(notice);
					}
					else if (cooldown < 0)
					{
						BannerLayer notice = new BannerLayer(Localizer.lookup("notices", "alliance_ping_failed_body"));
						notice.Header = Localizer.lookup("notices", "alliance_ping_failed_header");
						notice.AdditionalCameras = new List<Camera>(){NGUIUtils.UiCam};
						LayerManager.Current.addLayer(notice);
					}
				}
			};

			onPlayerCardClose();
		}

		private void onVisit()
		{
			visitPlayer(m_playerInfo.PlayerId);
			onPlayerCardClose();
		}
		
		/// <summary>
		/// The default invite text goes into m_inputText, onTextInput replaces it as the user
		/// types, and onInvitePlayer sends whatever it holds. The card stays open until that
		/// callback.
		/// </summary>
		private void onInvite()
		{
			PopupLayer popup = new PopupLayer(null, PopupLayer.EType.YesNo, onInvitePlayer);
			popup.Header = Localizer.lookup("notices", "invite_player_header");
			popup.Insert = setInsignia;

			world.alliance.AllianceInfo alliance = world.alliance.Alliance.PlayerAlliance.Info;
			m_inputText = popup.InputStartText = Localizer.lookup("notices", "alliance_invite_default_text", new Dictionary<string, string>()
			{
					{"invited", m_playerInfo.PlayerName},
					{"alliance", alliance.Name}
			});

			popup.OnTextInput = onTextInput;
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}
		
		private void showAllianceError(int error)
		{
			// The header and body keys end in the numeric error code from canInvite.
			string header = Localizer.lookup("notices", "alliance_error_header_"+error, Localizer.sub("name", m_playerInfo.PlayerName));
			string body = Localizer.lookup("notices", "alliance_error_desc_"+error, Localizer.sub("name", m_playerInfo.PlayerName));
			BannerLayer errorLayer = new BannerLayer(body);
			errorLayer.Header = header;
			errorLayer.AdditionalCameras = new List<Camera>(){NGUIUtils.UiCam};
			LayerManager.Current.addLayer(errorLayer);
		}
		
		private void onTextInput(string inputText)
		{
			m_inputText = inputText;
		}

		/// <summary>
		/// Closes the card whatever the answer. The invite is sent only on Yes while an alliance is
		/// loaded.
		/// </summary>
		private void onInvitePlayer(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes && world.alliance.Alliance.PlayerAlliance != null)
			{
				world.alliance.Alliance.PlayerAlliance.invite(m_playerInfo.PlayerId, null, m_inputText);
				
				BannerLayer notice = new BannerLayer(Localizer.lookup("notices", "alliance_invite_confirmation_description", Localizer.sub("name", m_playerInfo.PlayerName)));
				notice.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(notice);
			}
			close();
		}
		
		private void onViewAlliance()
		{
			UIDispatcher.displayAlliance(m_playerInfo.AllianceId);
			close();
		}

		/// <summary>
		/// The card stays open until onKickPlayer runs, because that callback reads m_playerInfo.
		/// </summary>
		private void onKickAllianceMember()
		{
			Dictionary<string, string> s = new Dictionary<string, string>() {{"name", m_playerInfo.PlayerName}};
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "alliance_kick_description", s), PopupLayer.EType.YesNo, onKickPlayer);
			popup.Header = Localizer.lookup("notices", "alliance_kick_header", s);
			popup.Insert = delegate(Transform trans){
				setInsignia(trans, world.alliance.Alliance.PlayerAlliance.Info.Insignia);
			};

            popup.ButtonLabels = new string[] { Localizer.lookup("ui", "cancel"), Localizer.lookup("ui", "playercard_kick") };
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}
		
		private void onKickPlayer(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes && world.alliance.Alliance.PlayerAlliance != null)
			{
				Dictionary<string, string> s = new Dictionary<string, string>() {{"name", m_playerInfo.PlayerName}};
				BannerLayer notice = new BannerLayer(Localizer.lookup("notices", "alliance_kick_confirmation_description", s));
				notice.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(notice);

				world.alliance.Alliance.PlayerAlliance.remove(m_playerInfo.PlayerId);
			}
			close();
		}
		
		/// <summary>
		/// Checks membership again at click time, since the list may have changed since the card
		/// was built.
		/// </summary>
		private void onTestAllianceBuddyDefence()
		{
			world.alliance.Alliance a = world.alliance.Alliance.PlayerAlliance;

			if (!a.isMember(m_playerInfo.PlayerId))
			{
				showIsNoMember();
				close();
				return;
			}

			CombatInstance.AttackAllianceMember(CombatState.Location, m_playerInfo.PlayerId);
			close();
		}
		
		/// <summary>
		/// The new rank is the current enum value plus one. Its name key is built from the enum
		/// name. The card closes at once, so the player id travels as popup data, because close()
		/// clears m_playerInfo before the answer arrives.
		/// </summary>
		private void onPromoteAllianceMember()
		{
			world.alliance.Alliance a = world.alliance.Alliance.PlayerAlliance;

			if (!a.isMember(m_playerInfo.PlayerId))
			{
				showIsNoMember();
				close();
				return;
			}
			
			world.alliance.AllianceRank memberRank = a.Members[m_playerInfo.PlayerId].Rank;
		 	world.alliance.AllianceRank newMemberRank = memberRank + 1;
		   	string rankName = Localizer.lookup("ui", "alliancemember_rank_"+newMemberRank);
		  	
		 	// Promotion to vice_leader is refused with an Ok popup and no callback when there are
		 	// already three or more officers. Example: 3 officers fills the subtext with 3 and 3.
		 	if (newMemberRank == world.alliance.AllianceRank.vice_leader && a.NumOfficers() >= 3)
		   	{
				Dictionary <string, string> s = new Dictionary<string, string>() {{"name", m_playerInfo.PlayerName},{"rank", rankName}};
				Dictionary <string, string> t = new Dictionary<string, string>(){{"value1", a.NumOfficers().ToString(CultureInfo.InvariantCulture)}, {"value2", 3.ToString(CultureInfo.InvariantCulture)}};
				
				PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "alliance_promote_officerlimit_description", s), PopupLayer.EType.Ok, null)
				{
					Header = Localizer.lookup("notices", "alliance_promote_officerlimit_header"),
					Insert = delegate(Transform trans){
						setInsignia(trans, world.alliance.Alliance.PlayerAlliance.Info.Insignia);
					},
					ButtonSubtext = Localizer.lookup("ui", "promote_officer_limit", t),
					ButtonLabels = new string[] { Localizer.lookup("ui", "cancel"), Localizer.lookup("ui", "playercard_promote") }
				};
				popup.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(popup);
				close();
		   		return;
		    }

		   	PopupLayer popup2;

			// The three branches differ only in text. vice_leader shows the officer count, and
			// leader uses the swap leader texts.
			if (newMemberRank == world.alliance.AllianceRank.vice_leader)
			{
				Dictionary<string, string> textParams = new Dictionary<string, string>() {{"name", m_playerInfo.PlayerName},{"rank", rankName}};
				Dictionary <string, string> t = new Dictionary<string, string>(){{"value1", a.NumOfficers().ToString(CultureInfo.InvariantCulture)}, {"value2", 3.ToString(CultureInfo.InvariantCulture)}};
				
				popup2 = new PopupLayer(Localizer.lookup("notices", "alliance_promote_description", textParams), PopupLayer.EType.YesNo, onPromotePlayer, m_playerInfo.PlayerId);
				popup2.Header = Localizer.lookup("notices", "alliance_promote_header", textParams);
				popup2.ButtonSubtext =  Localizer.lookup("ui", "promote_officer_limit", t);
				popup2.ButtonLabels = new string[] { Localizer.lookup("ui", "cancel"), Localizer.lookup("ui", "playercard_promote") };
			}
			else if (newMemberRank == world.alliance.AllianceRank.leader)
			{
				Dictionary<string, string> textParams = new Dictionary<string, string>() {{"name", m_playerInfo.PlayerName},{"rank", rankName}};
				string header = Localizer.lookup("notices", "alliance_promote_swap_leader_header", textParams);
				string desc = Localizer.lookup("notices", "alliance_promote_swap_leader_description", textParams);

				popup2 = new PopupLayer(desc, PopupLayer.EType.YesNo, onPromotePlayer, m_playerInfo.PlayerId);
				popup2.ButtonLabels = new string[] { Localizer.lookup("ui", "cancel"), Localizer.lookup("ui", "playercard_promote") };
				popup2.Header = header;

			}
			else
			{
				Dictionary<string, string> s = new Dictionary<string, string>(){{"name", m_playerInfo.PlayerName}};
				popup2 = new PopupLayer(Localizer.lookup("notices", "alliance_promote_description", s), PopupLayer.EType.YesNo, onPromotePlayer, m_playerInfo.PlayerId);
				popup2.ButtonLabels = new string[] { Localizer.lookup("ui", "cancel"), Localizer.lookup("ui", "playercard_promote") };
				popup2.Header = Localizer.lookup("notices", "alliance_promote_header", s);
			}
			
			popup2.Insert = delegate(Transform trans){
				setInsignia(trans, world.alliance.Alliance.PlayerAlliance.Info.Insignia);
			};
			popup2.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup2);
			close();
		}
		
		/// <summary>
		/// Unlike promote, this leaves the card open until onDemotePlayer closes it. The id is
		/// still passed as popup data.
		/// </summary>
		private void onDemoteAllianceMember()
		{
			world.alliance.Alliance a = world.alliance.Alliance.PlayerAlliance;
		   	if (!a.isMember(m_playerInfo.PlayerId))
			{
				showIsNoMember();
				close();
				return;
			}
			
			Dictionary<string, string> s = new Dictionary<string, string>(){{"name", m_playerInfo.PlayerName}};
		 	PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "alliance_demote_description", s), PopupLayer.EType.YesNo, onDemotePlayer, m_playerInfo.PlayerId);
		  	popup.Header = Localizer.lookup("notices", "alliance_demote_header", s);
	     	popup.Insert = delegate(Transform trans){
				setInsignia(trans, world.alliance.Alliance.PlayerAlliance.Info.Insignia);
			};
            popup.ButtonLabels = new string[] { Localizer.lookup("ui", "cancel"), Localizer.lookup("ui", "playercard_demote") };
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}
		
		private void showIsNoMember()
		{
			Dictionary <string, string> s = new Dictionary<string, string>() {{"name", m_playerInfo.PlayerName}};
			PopupLayer popup2 = new PopupLayer(Localizer.lookup("notices", "alliance_not_a_member_description", s), PopupLayer.EType.Ok)
			{
				Header = Localizer.lookup("notices", "alliance_not_a_member_Header", s),
				Insert = delegate(Transform trans){
					setInsignia(trans, world.alliance.Alliance.PlayerAlliance.Info.Insignia);
				}
			};
			
			LayerManager.Current.addLayer(popup2);
		}

		/// <summary>
		/// Sends the promotion with onAllianceResult as its callback, then builds the banner from
		/// the member entry as it reads at that moment.
		/// </summary>
		private void onPromotePlayer(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes)
			{
				int id = (int)data;
				world.alliance.Alliance.PlayerAlliance.promotemember(id, onAllianceResult);

				world.alliance.MemberEntry entry = world.alliance.Alliance.PlayerAlliance.Members[id];
				Dictionary<string, string> s = new Dictionary<string, string>()
				{
						{"name", entry.Info.Name},
						{"rank", entry.RankName}
				};

				BannerLayer popupLayer = new BannerLayer(Localizer.lookup("notices", "alliance_promotion_confirmation_description", s));
				popupLayer.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(popupLayer);
			}
			close();
		}
		
		private void onDemotePlayer(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes)
			{
				int id = (int)data;
				world.alliance.Alliance.PlayerAlliance.demotemember(id, onAllianceResult);

				world.alliance.MemberEntry entry = world.alliance.Alliance.PlayerAlliance.Members[id];
				Dictionary<string, string> s = new Dictionary<string, string>()
				{
						{"name", entry.Info.Name},
						{"rank", entry.RankName}
				};

				BannerLayer popupLayer = new BannerLayer(Localizer.lookup("notices", "alliance_demotion_confirmation_description", s));
				popupLayer.AdditionalCameras.Add(NGUIUtils.UiCam);
				LayerManager.Current.addLayer(popupLayer);
			}
			close();
		}

		/// <summary>
		/// Reloads the player's alliance only when the server call succeeded.
		/// </summary>
		private void onAllianceResult(world.alliance.AllianceResult result)
		{
			if (result.isOK())
			{
				world.alliance.Alliance.readPlayerAlliance();
			}
		}
		
		private void onMute()
		{
			Dictionary<string, string> s = new Dictionary<string, string>() {{"name", m_playerInfo.PlayerName}};	
			PopupLayer popup = new PopupLayer(Localizer.lookup("notices", "chat_want_to_mute_player", s), PopupLayer.EType.YesNo, onMutePlayer);
			popup.Header = Localizer.lookup("notices", "chat_mute_player", s);
			popup.Insert = setInsignia;
			popup.AdditionalCameras.Add(NGUIUtils.UiCam);
			LayerManager.Current.addLayer(popup);
		}
		
		/// <summary>
		/// On Yes it mutes the chat handle locally and also reports the player with the chat
		/// message that was clicked.
		/// </summary>
		private void onMutePlayer(PopupLayer.EResult result, object data)
		{
			if (result == PopupLayer.EResult.Yes)
			{
				daltezo.chat.ChatController.Instance.MuteChatParticipant(m_playerInfo.ChatJid, m_playerInfo.PlayerName);
				rpc.User.report(m_playerInfo.PlayerId, "mute", m_playerInfo.Message);
			}
			close();
		}
		
		/// <summary>
		/// Used by popups about the local player's alliance. It passes null when no alliance is
		/// loaded, which gives the fallback sprite.
		/// </summary>
		private void setInsignia(Transform trans)
		{
			string insignia = world.alliance.Alliance.PlayerAlliance == null ? null : world.alliance.Alliance.PlayerAlliance.Info.Insignia;
			setInsignia(trans, insignia);
		}
		
		/// <summary>
		/// An empty insignia turns on the insert's own sprite with a fixed rank icon. Otherwise an
		/// alliance badge is created under the transform.
		/// </summary>
		private void setInsignia(Transform trans, string allianceInsignia)
		{
			if (string.IsNullOrEmpty(allianceInsignia))
			{
				UISprite sprite = trans.GetComponent<UISprite>();
				if (sprite != null)
				{
					sprite.enabled = true;
					sprite.spriteName = "ic_CommandRank";
				}
			}
			else
			{
				AllianceBadge.CreateForPopup(trans, allianceInsignia);
			}
		}
		
		/// <summary>
		/// Handler for the dispatcher close event, also called by button callbacks.
		/// </summary>
		private void onPlayerCardClose()
		{
			close();
		}

		/// <summary>
		/// Destroys the current card (Unity removes it at the end of the frame), clears its
		/// references and returns its info for Create's repeat-click check. Returns null when no
		/// card is open.
		/// </summary>
		private static PlayerInfo close()
		{
			PlayerInfo old = null;

			if (m_controller != null)
			{
				old = m_controller.m_playerInfo;
				GameObject.Destroy(m_controller.gameObject);

				m_controller.m_anchorParent = null;

                m_controller.m_playerInfo = null;
				m_controller.m_table = null;
				m_controller.m_pane = null;
				m_controller = null;
			}
		    return old;
		}
	}
}
