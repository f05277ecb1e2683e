/*
 * Declares a parameterless callback for available rooms, so listeners receive no arguments.
 */
namespace daltezo.chat
{
	public delegate void OnAvailableRoomsDelegate();
}
