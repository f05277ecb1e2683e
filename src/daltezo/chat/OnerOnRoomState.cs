/*
 * Declares a room state callback with the same single ChatRoom signature as the messages callback.
 */
namespace daltezo.chat
{
	public delegate void OnRoomStateDelegate(ChatRoom _room);
}
