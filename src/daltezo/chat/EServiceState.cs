/*
 * Defines chat service connection states, with CLOSED as the zero default and CONNECTED last.
 */
namespace daltezo.chat
{
	public enum EServiceState
	{
		CLOSED,
		CONNECTING,
		UNAVAILABLE,
		CONNECTED
	}
}
