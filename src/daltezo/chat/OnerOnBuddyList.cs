/*
 * Declares a callback that receives a BuddyList instance as its only argument.
 */
namespace daltezo.chat
{
	public delegate void OnBuddyListDelegate(BuddyList _buddyList);
}
