namespace daltezo.chat
{
	/// <summary>
	/// The chat service of the game.
	/// </summary>
	public class ChatController
	{
		public static ChatController Instance = new ChatController();

		private BuddyManager m_buddyManager = new BuddyManager();

		public BuddyManager GetBuddyManager()
		{
			return m_buddyManager;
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
