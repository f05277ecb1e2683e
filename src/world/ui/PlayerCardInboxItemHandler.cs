/*
 * Base for inbox rows about another player: the constructor reads that player's id, name, command
 * rank, rating and alliance from the message data, and updateData makes a click on the log rung
 * open the player's card. Subclasses call setWinLoss and setAlliance after a rung is shown, and
 * addShareReplay to offer sharing a replay into alliance chat through a yes/no popup. The replay
 * properties default to null and are filled in by subclasses.
 */
using System.Collections.Generic;
using UI;

namespace world.ui
{
	public class PlayerCardInboxItemHandler : InboxItemHandler
	{
		protected int m_playerId = -1;
		protected string m_playerName = null;
		protected int m_commandRank = -1;
		protected int m_rating = 0;

		protected string m_allianceId = null;
		protected string m_allianceName = null;

		public PlayerCardInboxItemHandler(object messageData, InboxTopic topic) : base(messageData)
		{
			Dictionary<string,object> objData = (Dictionary<string,object>)messageData;
			Dictionary<string,object> data = (Dictionary<string,object>)objData["data"];

			m_playerId = settings.SettingsReader.getPossibleInt(data, "i");
			m_playerName = settings.SettingsReader.getPossibleString(data, "n");
			m_commandRank = settings.SettingsReader.getPossibleInt(data, "cr");

			// Attack messages keep the alliance under "tai"/"tan", every other topic under
			// "aai"/"aan".
			if(topic == InboxTopic.Attack)
			{
				m_allianceId = settings.SettingsReader.getPossibleString(data, "tai");
				m_allianceName = settings.SettingsReader.getPossibleString(data, "tan");
			}
			else
			{
				m_allianceId = settings.SettingsReader.getPossibleString(data, "aai");
				m_allianceName = settings.SettingsReader.getPossibleString(data, "aan");
			}
			
			m_rating = settings.SettingsReader.getPossibleInt(data, "rt");
		}

		public override void updateData(UnityEngine.Transform container)
		{
			base.updateData(container);
			// The click is bound on the log rung only, and only when the container has one.
			UnityEngine.Transform itemLog = utils.UnityUtils.getTransform(container.gameObject, "RungLog");
			if(itemLog != null)
			{
				utils.NGUIUtils.setClick(itemLog.gameObject, onPlayerShowPlayerCard, true);
			}
		}

		/// <summary>
		/// Needs m_activeTransform, so call after showChildsByTopic; exactly one of the two markers
		/// ends up visible.
		/// </summary>
		protected virtual void setWinLoss(bool win)
		{
			UnityEngine.Transform winTrans = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "You Won");
			UnityEngine.Transform lossTrans = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "You Lost");

			winTrans.gameObject.SetActive(win);
			lossTrans.gameObject.SetActive(!win);

			utils.NGUIUtils.setLabel(winTrans.gameObject, "Label", Localizer.lookup("ui:rungWinHeader"));
			utils.NGUIUtils.setLabel(lossTrans.gameObject, "Label", Localizer.lookup("ui:rungLostHeader"));
		}

		protected virtual void setAlliance(string name, string insignia)
		{
			UnityEngine.Transform spriteAlliance = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "Sprite Alliance");
			// A null name hides the alliance sprite and a null insignia hides the badge; the two
			// are handled separately.
			if(name != null)
			{
				spriteAlliance.gameObject.SetActive(true);
				utils.NGUIUtils.setLabel(spriteAlliance.gameObject, "Label Alliance", name);
			}
			else
			{
				spriteAlliance.gameObject.SetActive(false);
			}
			
			UnityEngine.Transform spriteLevel = utils.UnityUtils.getTransform(m_activeTransform.gameObject, "Sprite Level");
			if(insignia != null)
			{
				AllianceBadge.CreateOnSprite(spriteLevel.gameObject, insignia, true);
				AllianceBadge.showBadge(spriteLevel, true);
			}
			else
			{
				AllianceBadge.showBadge(spriteLevel, false);
			}
		}

		protected virtual void onPlayerShowPlayerCard()
		{
			PlayerInfo playerInfo = new PlayerInfo();
			playerInfo.PlayerId = m_playerId;
			playerInfo.PlayerName = m_playerName;
			playerInfo.AllianceId = m_allianceId;
			playerInfo.CommandRank = m_commandRank;
			PlayerCardController.Create(m_activeTransform.gameObject, 
				playerInfo,
				PlayerCardController.AnchorPosition.Center,
				PlayerCardController.ArrowPosition.Left);
		}

		protected void addShareReplay()
		{
			// Without a player alliance, Button03 keeps whatever state the caller left it in.
			if (alliance.Alliance.PlayerAlliance != null)
			{
				m_button03.gameObject.SetActive(true);
				utils.NGUIUtils.setClick(m_activeTransform.gameObject, "Button03", onShareReplay);
				utils.NGUIUtils.setLabel(m_activeTransform.gameObject, "Button03", 
					Localizer.lookup("ui", "inbox_shareReplay"));
			}
		}
		
		private void onShareReplay()
		{
			// The replay name is substituted as "value" into the notice text, which also seeds the
			// popup input.
			var tags = Localizer.sub("value", ReplayName);
			var defaultText = Localizer.lookup("notices", DefaultReplayText, tags);

			// The alliance info is read now and captured by the Insert callback.
			var info = alliance.Alliance.PlayerAlliance.Info;
			
			var popup = new Engine.PopupLayer(defaultText, Engine.PopupLayer.EType.YesNo,
				onReplay, null, true);
			popup.InputStartText = defaultText;
			popup.Header = Localizer.lookup("notices", "alliance_shareReplayHeader");
			// Passes the popup itself as data so onReplay can read the text the player typed.
			popup.OnResult = (Engine.PopupLayer.EResult result, object data) => { onReplay(result, popup); };
			popup.Insert = (UnityEngine.Transform trans) => 
			{ 
				setInsignia(trans, info.Insignia); 
			};
			popup.AdditionalCameras.Add(utils.NGUIUtils.UiCam);
			
			Engine.LayerManager.Current.addLayer(popup);
		}

		private void onReplay(Engine.PopupLayer.EResult result, object data)
		{
			// Only Yes shares; the replay is sent with the edited input, and then a confirmation
			// banner is shown.
			if(result == Engine.PopupLayer.EResult.Yes)
			{
				Engine.PopupLayer popup = (Engine.PopupLayer)data;
				
				ChatSystem.AllianceChatAdapter.OnShareReplay(MetaData, 
				                                             popup.getCurrentInput());
				
				//show a banner
				var banner = new Engine.BannerLayer(Localizer.lookup("notices", "alliance_replay_share_conf"));
				banner.AdditionalCameras = new List<UnityEngine.Camera>(){ utils.NGUIUtils.UiCam };
				
				Engine.LayerManager.Current.addLayer(banner);
			}
		}

		private void setInsignia(UnityEngine.Transform trans, string allianceInsignia)
		{
			UI.AllianceBadge.CreateForPopup(trans, allianceInsignia);
		}

		/// <summary>
		/// Subclasses override these three to supply the replay metadata, the notice key and the
		/// name.
		/// </summary>
		protected virtual string MetaData			{ get { return null; } }
		protected virtual string DefaultReplayText	{ get { return null; } }
		protected virtual string ReplayName			{ get { return null; } }
	}
}
