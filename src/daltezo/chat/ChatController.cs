using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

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
		private XmppStream m_stream;
		private ChatPump m_pump;
		private Dictionary<string, ChatRoom> m_rooms = new Dictionary<string, ChatRoom>();

		private static readonly XNamespace CLIENT = "jabber:client";
		private static readonly XNamespace AUTH = "jabber:iq:auth";
		private static readonly XNamespace ROSTER = "jabber:iq:roster";
		private static readonly XNamespace MUC = "http://jabber.org/protocol/muc";
		private static readonly XNamespace NICK = "http://jabber.org/protocol/nick";

		/// <summary>
		/// The account and server of this session, set when the session starts.
		/// </summary>
		public ChatConfig ChatConfig = new ChatConfig();

		public OnServiceStateDelegate OnServiceStateDelegate;
		public OnRoomStateDelegate OnRoomStateDelegate;
		public OnBuddyListDelegate OnBuddyListDelegate;
		public ChatMessageManager ChatMessageManager = new ChatMessageManager();

		public EServiceState ServiceState
		{
			get { return m_serviceState; }
		}

		/// <summary>
		/// Connects to the chat server of ChatConfig (its host and port; a config that names none
		/// leaves the chat unavailable). The stream's stanzas are handled on the game's thread, each
		/// frame: the user signs in with the session's handle and token, then reads the roster, says
		/// it is available and joins the global room and the alliance's.
		/// </summary>
		public void Connect()
		{
			if (m_serviceState == EServiceState.CONNECTING || m_serviceState == EServiceState.CONNECTED)
			{
				return;
			}
			setServiceState(EServiceState.CONNECTING);
			if (!ChatConfig.hasServer() || string.IsNullOrEmpty(ChatConfig.XmppHostname))
			{
				ChatLogger.Log("no chat server in the session");
				setServiceState(EServiceState.UNAVAILABLE);
				return;
			}
			m_stream = new XmppStream(ChatConfig.XmppHostname, ChatConfig.XmppPort, ChatConfig.XmppDomain);
			if (m_pump == null)
			{
				GameObject go = new GameObject("ChatController");
				Object.DontDestroyOnLoad(go);
				m_pump = go.AddComponent<ChatPump>();
			}
		}

		/// <summary>
		/// Closes the connection and connects again with the config as it is now (a new password,
		/// another alliance room).
		/// </summary>
		public void Reconnect()
		{
			close();
			setServiceState(EServiceState.CLOSED);
			Connect();
		}

		private void close()
		{
			if (m_stream != null)
			{
				m_stream.Close();
				m_stream = null;
			}
			foreach (ChatRoom room in m_rooms.Values)
			{
				room.Joined = false;
			}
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
		/// Handles what the server sent since the last frame.
		/// </summary>
		public void update()
		{
			XmppStream stream = m_stream;
			if (stream == null)
			{
				return;
			}
			foreach (XElement stanza in stream.Receive())
			{
				if (stream != m_stream)
				{
					return;
				}
				if (stanza == null)
				{
					close();
					setServiceState(EServiceState.UNAVAILABLE);
					return;
				}
				handle(stanza);
			}
		}

		private void handle(XElement stanza)
		{
			string type = (string)stanza.Attribute("type");
			string from = (string)stanza.Attribute("from") ?? "";
			int slash = from.IndexOf('/');
			string nick = slash < 0 ? null : from.Substring(slash + 1);
			if (stanza.Name.LocalName == "features")
			{
				m_stream.Send(new XElement(CLIENT + "iq", new XAttribute("type", "set"), new XAttribute("id", "auth"),
					new XElement(AUTH + "query", new XElement(AUTH + "username", ChatConfig.UserHandle), new XElement(AUTH + "password", ChatConfig.Password), new XElement(AUTH + "resource", ChatConfig.XmppResource))));
			}
			else if (stanza.Name == CLIENT + "iq" && (string)stanza.Attribute("id") == "auth")
			{
				if (type != "result")
				{
					ChatLogger.Log("the chat server refused " + ChatConfig.UserHandle);
					close();
					setServiceState(EServiceState.UNAVAILABLE);
					return;
				}
				m_stream.Send(new XElement(CLIENT + "iq", new XAttribute("type", "get"), new XAttribute("id", "roster"), new XElement(ROSTER + "query")));
				m_stream.Send(new XElement(CLIENT + "presence"));
				setServiceState(EServiceState.CONNECTED);
				JoinRoom(GetGlobalChatroomName());
				JoinRoom(GetAllianceChatroomName());
			}
			else if (stanza.Name == CLIENT + "iq" && stanza.Element(ROSTER + "query") != null)
			{
				List<BuddyEntry> buddies = new List<BuddyEntry>();
				foreach (XElement item in stanza.Element(ROSTER + "query").Elements(ROSTER + "item"))
				{
					BuddyEntry buddy = new BuddyEntry { Jid = (string)item.Attribute("jid"), Name = (string)item.Attribute("name") };
					foreach (XElement group in item.Elements(ROSTER + "group"))
					{
						buddy.Groups.Add(group.Value);
					}
					buddies.Add(buddy);
				}
				m_buddyManager.GetBuddyList().UpdateBuddies(buddies);
				onBuddyListChanged();
			}
			else if (stanza.Name == CLIENT + "presence" && nick != null)
			{
				// the user's own presence in a room tells that it joined (or left, or was refused)
				if (nick == ChatConfig.UserHandle)
				{
					ChatRoom room = GetRoom(from.Substring(0, slash));
					room.Joined = type == null;
					if (OnRoomStateDelegate != null)
					{
						OnRoomStateDelegate(room);
					}
				}
			}
			else if (stanza.Name == CLIENT + "message" && type == "groupchat")
			{
				ChatRoom room = GetRoom(slash < 0 ? from : from.Substring(0, slash));
				XElement subject = stanza.Element(CLIENT + "subject");
				XElement body = stanza.Element(CLIENT + "body");
				if (subject != null)
				{
					room.Subject = subject.Value;
					if (OnRoomStateDelegate != null)
					{
						OnRoomStateDelegate(room);
					}
				}
				else if (body != null && nick != null && !IsMuted(GetJid(nick)))
				{
					int id;
					int.TryParse(nick, out id);
					room.Messages.Add(new ChatMessage { Jid = GetJid(nick), PlayerId = id, PlayerName = (string)stanza.Element(NICK + "nick") ?? nick, Text = body.Value });
					ChatMessageManager.receive(room, room.Name);
				}
			}
		}

		/// <summary>
		/// The user's chat JID for a player handle.
		/// </summary>
		public string GetJid(string userHandle)
		{
			return userHandle + "@" + ChatConfig.XmppDomain;
		}

		public ChatRoom GetRoom(string roomName)
		{
			ChatRoom room;
			if (!m_rooms.TryGetValue(roomName, out room))
			{
				m_rooms[roomName] = room = new ChatRoom { Name = roomName };
			}
			return room;
		}

		/// <summary>
		/// Enters the room under the user's handle (while connected; a room of no name is none).
		/// </summary>
		public void JoinRoom(string roomName)
		{
			if (m_serviceState == EServiceState.CONNECTED && !string.IsNullOrEmpty(roomName) && !GetRoom(roomName).Joined)
			{
				m_stream.Send(new XElement(CLIENT + "presence", new XAttribute("to", roomName + "/" + ChatConfig.UserHandle), new XElement(MUC + "x")));
			}
		}

		/// <summary>
		/// Sends a message to a room that the user is in; an empty one is not sent.
		/// </summary>
		public bool SendMessage(string roomName, string text)
		{
			if (string.IsNullOrEmpty(text) || text.Trim().Length == 0 || m_serviceState != EServiceState.CONNECTED || !GetRoom(roomName).Joined)
			{
				return false;
			}
			m_stream.Send(new XElement(CLIENT + "message", new XAttribute("to", roomName), new XAttribute("type", "groupchat"), new XElement(CLIENT + "body", text)));
			return true;
		}

		private void onBuddyListChanged()
		{
			if (OnBuddyListDelegate != null)
			{
				OnBuddyListDelegate(m_buddyManager.GetBuddyList());
			}
		}

		/// <summary>
		/// Stores a roster entry with its groups on the server, and tells of the change.
		/// </summary>
		private void storeBuddy(BuddyEntry buddy)
		{
			onBuddyListChanged();
			if (m_serviceState != EServiceState.CONNECTED)
			{
				return;
			}
			XElement item = new XElement(ROSTER + "item", new XAttribute("jid", buddy.Jid));
			if (buddy.Name != null)
			{
				item.Add(new XAttribute("name", buddy.Name));
			}
			foreach (string group in buddy.Groups)
			{
				item.Add(new XElement(ROSTER + "group", group));
			}
			m_stream.Send(new XElement(CLIENT + "iq", new XAttribute("type", "set"), new XAttribute("id", "store"), new XElement(ROSTER + "query", item)));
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
			storeBuddy(buddy);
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
					storeBuddy(buddy);
				}
			}
		}
	
		/// <summary>
		/// Runs the chat's update each frame, across scenes.
		/// </summary>
		private class ChatPump : MonoBehaviour
		{
			private void Update()
			{
				Instance.update();
			}
		}
	}
}
