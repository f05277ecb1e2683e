using UnityEngine;

namespace daltezo.chat
{
	/// <summary>
	/// The chat's log: each entry is printed and handed to whoever listens on OnChatLog.
	/// </summary>
	public class ChatLogger
	{
		public delegate void ChatLog(object message);

		public static ChatLog OnChatLog;

		public static void Log(object message)
		{
			Debug.Log("[Chat] " + message);
			if (OnChatLog != null)
			{
				OnChatLog(message);
			}
		}
	}
}
