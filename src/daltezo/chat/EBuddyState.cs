/*
 * Defines buddy relationship states: pending requests in both directions, friend, neutral, social
 * friend and transient.
 */
namespace daltezo.chat
{
	public enum EBuddyState
	{
		FriendAskSent,
		FriendAskRecieved,
		Friend,
		Neutral,
		SocialFriend,
		Transient
	}
}
