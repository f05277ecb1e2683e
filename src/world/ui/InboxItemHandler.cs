/*
 * Base for one inbox row: the constructor keeps the raw message dictionary and reads its id and
 * age text, and updateData finds the four rung children under a row. showChildsByTopic then shows
 * one rung, hides the rest and collects that rung's four buttons for subclasses to wire.
 * Subclasses must call base.updateData before showChildsByTopic, since the rung fields start null.
 */
using System.Collections.Generic;

namespace world.ui
{
	public class InboxItemHandler
	{
		protected object m_messageData = null;

		private UnityEngine.Transform m_rungLog = null;
		private UnityEngine.Transform m_rungMessage = null;
		private UnityEngine.Transform m_rungReward = null;
		private UnityEngine.Transform m_rungAlliance = null;
		
		protected UnityEngine.Transform m_activeTransform = null;
		protected UnityEngine.Transform m_button01 = null;
		protected UnityEngine.Transform m_button02 = null;
		protected UnityEngine.Transform m_button03 = null;
		protected UnityEngine.Transform m_button04 = null;
		
		protected string m_message = null;
		protected string m_ago = null;
		/// <summary>
		/// Stays -1 when the handler is built with null data.
		/// </summary>
		protected int m_transactionId = -1;

		public InboxItemHandler(object messageData)
		{
			m_messageData = messageData;

			if (messageData != null)
			{
				Dictionary<string,object> objData = (Dictionary<string,object>)messageData;
				m_ago = getAgo(objData);
				// The id must be present and numeric; a missing key or a bad value throws from the
				// indexer or from int.Parse.
				m_transactionId = int.Parse(objData["id"].ToString());
			}
		}

		public int TransactionId
		{ get{ return m_transactionId; } }

		public virtual void dispose()
		{
		}

		/// <summary>
		/// The base row is never replaced by another row; subclasses can override this.
		/// </summary>
		public virtual bool removedBy(InboxItemHandler other)
		{
			return false;
		}

		protected string getAgo(Dictionary<string,object> objData)
		{
			if(objData.ContainsKey("stamp"))
			{
				long timestamp = long.Parse(objData["stamp"].ToString());
				timestamp = utils.TimeUtils.getServerTime() - timestamp;
				
				return Localizer.lookup("ui:time_timeAgo", Localizer.sub("value",
					utils.TimeUtils.format(timestamp)));
			}
			return null;
		}
		
		public virtual void updateData(UnityEngine.Transform item)
		{
			m_rungLog = utils.UnityUtils.getTransform(item.gameObject, "RungLog");
			m_rungMessage = utils.UnityUtils.getTransform(item.gameObject, "RungMessage");
			m_rungReward = utils.UnityUtils.getTransform(item.gameObject, "RungReward");
			m_rungAlliance = utils.UnityUtils.getTransform(item.gameObject, "RungAlliance");
		}

		protected string getSenderName(Dictionary<string,object> objData)
		{
			if(objData.ContainsKey("from_user_name"))
			{
				return objData["from_user_name"].ToString();
			}
			// Fallback shown as is, not localized, when the sender name key is absent.
			return "NoName";
		}

		protected int getSenderId(Dictionary<string,object> objData)
		{
			if(objData.ContainsKey("from_user_id"))
			{
				return int.Parse(objData["from_user_id"].ToString());
			}
			// -1 marks an unknown sender.
			return -1;
		}

		protected void showChildsByTopic(InboxTopic topic)
		{
			// All and Attack share the log rung; a topic not handled below leaves every rung and
			// m_activeTransform unchanged, and the buttons are then read from that previous
			// transform, if any.
			if(topic == InboxTopic.All || topic == InboxTopic.Attack)
			{
				m_rungLog.gameObject.SetActive(true);
				m_activeTransform = m_rungLog;
				
				m_rungMessage.gameObject.SetActive(false);
				m_rungReward.gameObject.SetActive(false);
				m_rungAlliance.gameObject.SetActive(false);
			}
			else if(topic == InboxTopic.Message)
			{
				m_rungMessage.gameObject.SetActive(true);
				m_activeTransform = m_rungMessage;
				
				m_rungLog.gameObject.SetActive(false);
				m_rungReward.gameObject.SetActive(false);
				m_rungAlliance.gameObject.SetActive(false);
			}
			else if(topic == InboxTopic.Reward)
			{
				m_rungReward.gameObject.SetActive(true);
				m_activeTransform = m_rungReward;
				
				m_rungLog.gameObject.SetActive(false);
				m_rungMessage.gameObject.SetActive(false);
				m_rungAlliance.gameObject.SetActive(false);
			}
			else if(topic == InboxTopic.Alliance)
			{
				m_rungAlliance.gameObject.SetActive(true);
				m_activeTransform = m_rungAlliance;
				
				m_rungLog.gameObject.SetActive(false);
				m_rungMessage.gameObject.SetActive(false);
				m_rungReward.gameObject.SetActive(false);
			}
			
			setupButtonsFromParent(m_activeTransform);
		}

		private void setupButtonsFromParent(UnityEngine.Transform parent)
		{
			// With no active rung the previous button fields are kept.
			if(parent == null)
			{
				return;
			}

			m_button01 = utils.UnityUtils.getTransform(parent.gameObject, "Button01");
			m_button02 = utils.UnityUtils.getTransform(parent.gameObject, "Button02");
			m_button03 = utils.UnityUtils.getTransform(parent.gameObject, "Button03");
			m_button04 = utils.UnityUtils.getTransform(parent.gameObject, "Button04");
		}
	}
}
