/*
 * Shows an invasion report row: the constructor reads the attacker, alliance, duration, rating
 * change, replay metadata and resource amounts, and updateData fills the active rung with them,
 * marks win or loss, and sets up the replay and share-replay buttons. Clicking the row opens the
 * attacker's card instead of the base player fields. Resource amounts come from the player's
 * stored invasion data when it has an entry under this message id, and are otherwise computed from
 * the message data.
 */
using System.Collections.Generic;
using settings;
using utils;
using UI;

namespace world.ui
{
	public class InvasionInboxItemHandler : PlayerCardInboxItemHandler
	{
		/// <summary>
		/// Indexed by EResource values; updateData reads the Phazon and Cash entries.
		/// </summary>
		private int[] m_resources = null;
		private float m_seconds = -1.0f;
		private float m_multiplier = 1.0f;

		private string m_metadata = null;

		private string m_attacker = null;
		private int m_attackerId = -1;
		private string m_attackerAllianceId = null;
		private string m_attackerAllianceName = null;
		private string m_attackerAllianceInsignia = null;

		private bool m_win = false;
		private int m_ratingDelta = 0;

		public InvasionInboxItemHandler(object messageData) : 
				base(messageData, InboxTopic.Invasion)
		{
			Dictionary<string, object> objData = (Dictionary<string, object>)messageData;
			Dictionary<string, object> data = (Dictionary<string, object>)objData["data"];
			int id = int.Parse(objData["id"].ToString());

			var player = Player.getPlayer(UserSerialization.ELocation.Home);

			if (player.InvasionData.Has(id.ToString()))
				m_resources = player.InvasionData.Get(id.ToString());
			else
				m_resources = combat.CombatResources.getInvasionResourcesLost(player, data);

			m_transactionId = int.Parse(objData["id"].ToString());
			
			m_seconds = SettingsReader.getPossibleFloat(data, "t");
			m_ratingDelta = SettingsReader.getPossibleInt(data, "drt");
			
			m_attacker = getSenderName(objData);
			m_attackerId = getSenderId(objData);
			// m_win is the inverse of the flag read under "rs".
			m_win = !SettingsReader.getPossibleBool(data, "rs");

			m_attackerAllianceId = SettingsReader.getPossibleString(data, "aai");
			m_attackerAllianceName = SettingsReader.getPossibleString(data, "aan");
			m_attackerAllianceInsignia = SettingsReader.getPossibleString(data, "aaf");
			
			// The metadata key must exist; its text is what the replay and share buttons pass on.
			m_metadata = objData["metadata"].ToString();
		}

		/// <summary>
		/// Overrides the base card so the click shows the attacker's id, name and alliance; the
		/// rank still comes from the base m_commandRank.
		/// </summary>
		override protected void onPlayerShowPlayerCard()
		{
			PlayerInfo playerInfo = new PlayerInfo();
			playerInfo.PlayerId = m_attackerId;
			playerInfo.PlayerName = m_attacker;
			playerInfo.AllianceId = m_attackerAllianceId;
			playerInfo.CommandRank = m_commandRank;
			PlayerCardController.Create(m_activeTransform.gameObject, 
				playerInfo,
				PlayerCardController.AnchorPosition.Center,
				PlayerCardController.ArrowPosition.Left);
		}

		public override void updateData(UnityEngine.Transform container)
		{
			base.updateData(container);
			showChildsByTopic(InboxTopic.Invasion);

			// The long cast drops the fraction of m_seconds, e.g. 12.7 becomes 12.
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Time", utils.TimeUtils.format((long)m_seconds));
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Level", m_commandRank.ToString(System.Globalization.CultureInfo.InvariantCulture));
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label RewardName", m_ago);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label RewardHeader", string.Empty);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label New", getIsThisMessageNewString());
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_attacker);
			// A positive amount gets a minus sign from getResourcePre, e.g. 500 shows as "-" plus
			// the formatted 500; zero or negative amounts get no prefix.
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Phazon", getResourcePre(m_resources[(int)EResource.Phazon]) + TextUtils.getResourceString((int)EResource.Phazon, m_resources[(int)EResource.Phazon]));
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Credits", getResourcePre(m_resources[(int)EResource.Cash])+ TextUtils.getResourceString((int)EResource.Cash, m_resources[(int)EResource.Cash]));
			
			UnityEngine.Transform rank = UnityUtils.getTransform(m_activeTransform.gameObject, "Sprite Rank");
			// The rank badge shows only for a nonzero rating change: +15 uses the positive string
			// and -15 the negative one, both with the value 15.
			if(m_ratingDelta != 0)
			{
				rank.gameObject.SetActive(true);
				NGUIUtils.setLabel(rank.gameObject, "Label",
					Localizer.lookup(
						"ui", m_ratingDelta > 0 ? "genericPositive" : "genericNegative",
						Localizer.sub("value",	UnityEngine.Mathf.Abs(m_ratingDelta).ToString())));
			}
			else
			{
				rank.gameObject.SetActive(false);
			}
			
			setAlliance(m_attackerAllianceName, m_attackerAllianceInsignia);
			setWinLoss(m_win);

			// Buttons 1 to 3 are hidden first, so the share button from addShareReplay appears
			// only when the player has an alliance.
			initButtons();
		}

		private string getResourcePre(int amount)
		{
			if (amount > 0)
				return "-";
			return string.Empty;
		}

		protected string getIsThisMessageNewString()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			if(!player.Transactions.hasSeen(m_transactionId))
			{
				return Localizer.lookup("ui:socialRung_New");
			}
			return string.Empty;
		}
		
		private void initButtons()
		{
			m_button01.gameObject.SetActive(false);
			m_button02.gameObject.SetActive(false);
			m_button03.gameObject.SetActive(false);
			
			NGUIUtils.setClick(m_activeTransform.gameObject, "Button04", onReplay);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Button04", Localizer.lookup("ui", "inbox_replay"));

			addShareReplay();
		}

		private void onReplay()
		{
			// The world is left before the replay starts; the replay gets the metadata, the local
			// user id and the "def" argument.
			WorldDispatcher.leavingWorld();
			combat.replay.Replay.play(m_metadata, net.CYTATEC.instance.getUserId(), "def");
		}

		override protected string MetaData { get { return m_metadata; } }
		override protected string DefaultReplayText { get { return "alliance_shareReplayInvasion"; } }
		override protected string ReplayName { get { return m_attacker; } }
	}
}
