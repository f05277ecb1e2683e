namespace daltezo.chat
{
	/// <summary>
	/// A chat room that the room delegates report on.
	/// </summary>
	public class ChatRoom
	{
	}
}
