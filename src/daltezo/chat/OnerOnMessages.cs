/*
 * Declares a messages callback that receives the ChatRoom concerned as its only argument.
 */
namespace daltezo.chat
{
	public delegate void OnMessagesDelegate(ChatRoom _room);
}
