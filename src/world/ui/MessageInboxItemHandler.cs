/*
 * Shows a plain text message row with a delete button. The constructor builds the text from either
 * a data dictionary or a bare value, and updateData shows the rung for the InboxTopic property and
 * writes the text and age. Deleting removes the transaction locally, from the notification bubble
 * and on the server before raising OnMessageDeleted. Subclasses change behaviour through the
 * virtual text, header, topic and button methods.
 */
using System;
using System.Collections.Generic;
using UI;
using utils;

namespace world.ui
{
	public class MessageInboxItemHandler : InboxItemHandler
	{
		public delegate void onCallback(MessageInboxItemHandler handler);
		public onCallback OnMessageDeleted = null;

		private SocialNotifs m_socialNotifs = null;
		private int m_timestamp = 0;
		
		protected string m_header;

		public MessageInboxItemHandler(object messageData, SocialNotifs socialNotifs) : base(messageData)
		{
			m_socialNotifs = socialNotifs;

			Dictionary<string,object> objData = (Dictionary<string,object>)messageData;
			string senderName = getSenderName(objData);
			
			// Dictionary data goes through getMessage and getHeader; any other value is shown as
			// its string.
			if (objData["data"] is Dictionary<string, object>)
			{
				Dictionary<string,object> data = objData["data"]
					as Dictionary<string,object>;
				m_message = getMessage(data, senderName);
				m_header = getHeader(data);

				// A colon after the first character marks a localization key; since IndexOf must
				// be above 0, a leading colon does not count.
				if (m_header != null && m_header.IndexOf(':') > 0)
				{
					m_header = Localizer.lookup(m_header);
				}
			}
			else
			{
				m_message = objData["data"].ToString();
			}
			m_timestamp = settings.SettingsReader.getPossibleInt(objData, "stamp");
		}

		protected virtual string getMessage(Dictionary<string, object> data, string sender)
		{
			// E.g. "ui:key" is looked up as a key, while "hi" from sender "S" becomes "S:hi"; a
			// null sender leaves the text unchanged.
			string msg = data["message"].ToString();
			if (msg.IndexOf(':') > 0)
			{
				msg = Localizer.lookup(msg);
			}
			else if (sender != null)
			{
				msg = sender + ":" + msg;
			}
			return msg;
		}

		protected virtual string getHeader(Dictionary<string, object> data)
		{
			return settings.SettingsReader.getPossibleString(data, "header");
		}

		protected virtual string localize(string text, Dictionary<string,object> objData)
		{
			return Localizer.lookup(text);
		}

		public override void updateData(UnityEngine.Transform container)
		{
			if(container == null)
			{
				return;
			}
			
			base.updateData(container);
			showChildsByTopic(InboxTopic);

			initText(m_timestamp);
			initButtons();
		}
		
		/// <summary>
		/// Subclasses override this to show a different rung with the same text and delete flow.
		/// </summary>
		protected virtual InboxTopic InboxTopic
		{ get { return world.ui.InboxTopic.Message; } }

		protected virtual void initText(int timestamp)
		{
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_message);
			addTime(timestamp);
		}

		protected void addTime(int timestamp)
		{
			// The elapsed value is server time minus the stored stamp, e.g. 1000 - 940 formats 60.
			String time = TimeUtils.format(TimeUtils.getServerTime() - timestamp);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Time", time);
		}

		protected virtual void initButtons()
		{
			m_button01.gameObject.SetActive(false);
			m_button02.gameObject.SetActive(false);
			m_button03.gameObject.SetActive(false);

            if (m_activeTransform == null)
            {
                Logger.Crash("null m_activeTransform");
                return;
            }

            NGUIUtils.setClick(m_activeTransform.gameObject, "Button04", onDelete);
            NGUIUtils.setLabel(m_activeTransform.gameObject, "Button04", Localizer.lookup("ui", "inbox_delete"));
		}

		protected void onDelete()
		{
			deleteMessage();
		}

		protected void deleteMessage()
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			//delete the transaction from the player object
			player.Transactions.delete(TransactionId);
			
			//remove from the current speech bubble
			m_socialNotifs.remove(new List<int>(){TransactionId});
			
			//delete the transactions from the server
			rpc.Transaction.destroy(TransactionId);
			
			// Listeners are told only after all three deletions have been issued.
			if(OnMessageDeleted != null)
			{
				OnMessageDeleted(this);
			}
		}
	}
}
