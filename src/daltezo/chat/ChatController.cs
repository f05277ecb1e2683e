namespace daltezo.chat
{
	/// <summary>
	/// The chat service of the game.
	/// </summary>
	public class ChatController
	{
		public static ChatController Instance = new ChatController();

		private BuddyManager m_buddyManager = new BuddyManager();
		private EServiceState m_serviceState = EServiceState.CLOSED;

		/// <summary>
		/// The account and server of this session, set when the session starts.
		/// </summary>
		public ChatConfig ChatConfig = new ChatConfig();

		public OnServiceStateDelegate OnServiceStateDelegate;
		public OnRoomStateDelegate OnRoomStateDelegate;
		public ChatMessageManager ChatMessageManager = new ChatMessageManager();

		public EServiceState ServiceState
		{
			get { return m_serviceState; }
		}

		/// <summary>
		/// Connects to the chat server of ChatConfig. The game's chat speaks XMPP, and this build
		/// carries no XMPP transport, so a connection is reported unavailable; so is a config that
		/// names no server.
		/// </summary>
		public void Connect()
		{
			if (m_serviceState == EServiceState.CONNECTING || m_serviceState == EServiceState.CONNECTED)
			{
				return;
			}
			setServiceState(EServiceState.CONNECTING);
			if (!ChatConfig.hasServer())
			{
				ChatLogger.Log("no chat server in the session");
			}
			else
			{
				ChatLogger.Log("no XMPP transport for " + ChatConfig.XmppDomain);
			}
			setServiceState(EServiceState.UNAVAILABLE);
		}

		/// <summary>
		/// Closes the connection and connects again with the config as it is now (a new password,
		/// another alliance room).
		/// </summary>
		public void Reconnect()
		{
			setServiceState(EServiceState.CLOSED);
			Connect();
		}

		private void setServiceState(EServiceState state)
		{
			m_serviceState = state;
			if (OnServiceStateDelegate != null)
			{
				OnServiceStateDelegate(state);
			}
		}

		/// <summary>
		/// The rooms of the chat service: the one for all players and the one of the session's
		/// alliance (none without an alliance).
		/// </summary>
		public string GetGlobalChatroomName()
		{
			return "global@" + ChatConfig.ChatServiceName;
		}

		public string GetAllianceChatroomName()
		{
			return string.IsNullOrEmpty(ChatConfig.AllianceId) ? null : ChatConfig.AllianceId + "@" + ChatConfig.ChatServiceName;
		}

		public BuddyManager GetBuddyManager()
		{
			return m_buddyManager;
		}

		/// <summary>
		/// Mutes a participant: it goes into the roster's "blocked" group (added to the roster under
		/// its name when not there yet).
		/// </summary>
		public void MuteChatParticipant(string jid, string name)
		{
			BuddyEntry buddy = m_buddyManager.GetBuddyList().GetBuddy(jid);
			if (buddy == null)
			{
				buddy = new BuddyEntry { Jid = jid, Name = name };
				m_buddyManager.GetBuddyList().AddBuddy(buddy);
			}
			buddy.Groups.Add("blocked");
		}

		public bool IsMuted(string jid)
		{
			BuddyEntry buddy = jid == null ? null : m_buddyManager.GetBuddyList().GetBuddy(jid);
			return buddy != null && buddy.Blocked;
		}

		/// <summary>
		/// Lifts a mute: the participant leaves the roster's "blocked" group.
		/// </summary>
		public void UnmuteChatParticipant(string jid, string name)
		{
			foreach (BuddyEntry buddy in m_buddyManager.GetBuddyList())
			{
				if (buddy.Jid == jid)
				{
					buddy.Groups.Remove("blocked");
				}
			}
		}
	}
}
