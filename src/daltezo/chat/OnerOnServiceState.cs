/*
 * Declares a callback that receives an EServiceState value as its only argument.
 */
namespace daltezo.chat
{
	public delegate void OnServiceStateDelegate(EServiceState _state);
}
