using System.Linq;
using daltezo.chat;
using Platform;
using UnityEngine;
using utils;

/// <summary>
/// Starts the friends: the chat's roster, which comes with its connection, the game ids of
/// the Game Center friends and, linked, the Play Games friends.
/// </summary>
public class InitFriends : BatchJob {

	public InitFriends () : base () {
		AddDependency (typeof (InitChatSystem));
		AddDependency (typeof (InitGameCenter));
	}

	public override void Perform() {
		BuddyList friends = ChatController.Instance.GetBuddyManager().GetBuddyList();
		Debug.Log("[InitFriends] " + friends.Count() + " friends in the chat's roster, chat " + ChatController.Instance.ServiceState);
		GameCenterManager.lookupGameUserIdsForFriendIds();
		if (PlayGameServicesManager.linked) PlayGameServicesManager.loadFriends(null);
		OnComplete();
	}
}
