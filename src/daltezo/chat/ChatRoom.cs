using System.Collections.Generic;

namespace daltezo.chat
{
	/// <summary>
	/// A chat room that the room delegates report on: its name (the room's JID), whether the user
	/// is in it, its subject (the message of the day) and the messages that came into it.
	/// </summary>
	public class ChatRoom
	{
		public string Name;
		public bool Joined;
		public string Subject;
		public List<ChatMessage> Messages = new List<ChatMessage>();
	}

	/// <summary>
	/// A message of a room: its sender (the player's chat JID, id and name) and its text.
	/// </summary>
	public class ChatMessage
	{
		public string Jid;
		public int PlayerId;
		public string PlayerName;
		public string Text;
	}
}
