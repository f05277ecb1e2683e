using System.Collections.Generic;

namespace daltezo.chat
{
	/// <summary>
	/// The messages that came into the rooms: how many of each room's are unread, and
	/// OnMessageInRoom told of each new one.
	/// </summary>
	public class ChatMessageManager
	{
		public OnMessagesDelegate OnMessageInRoom;

		private Dictionary<string, int> m_unread = new Dictionary<string, int>();

		/// <summary>
		/// A message came into the room of that name.
		/// </summary>
		public void receive(ChatRoom room, string roomName)
		{
			m_unread[roomName] = getUnreadCount(roomName) + 1;
			if (OnMessageInRoom != null)
			{
				OnMessageInRoom(room);
			}
		}

		public int getUnreadCount(string roomName)
		{
			int count;
			return roomName != null && m_unread.TryGetValue(roomName, out count) ? count : 0;
		}

		/// <summary>
		/// The room's messages have been read.
		/// </summary>
		public void markRead(string roomName)
		{
			m_unread.Remove(roomName);
		}
	}
}
