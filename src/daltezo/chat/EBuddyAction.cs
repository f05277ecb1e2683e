/*
 * Defines buddy list change actions: add, update and remove, followed by Invalid.
 */
namespace daltezo.chat
{
	public enum EBuddyAction
	{
		Add,
		Update,
		Remove,
		Invalid
	}
}
