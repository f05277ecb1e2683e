namespace daltezo.chat
{
	/// <summary>
	/// Keeps the roster of the chat account.
	/// </summary>
	public class BuddyManager
	{
		private BuddyList m_buddyList = new BuddyList();

		public BuddyList GetBuddyList()
		{
			return m_buddyList;
		}
	}
}
