/*
 * Defines buddy presence values, with Null as the zero default and Unknown and Invalid kept
 * separate.
 */
namespace daltezo.chat
{
	public enum EBuddyOnline
	{
		Null,
		Online,
		Offline,
		Unknown,
		Invalid
	}
}
