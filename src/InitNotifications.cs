/*
 * Initialises NotificationsManager after CYTATEC and the title screen, passing OnComplete as its
 * callback.
 */
using UnityEngine;

using rpc;
using utils;


public class InitNotifications : BatchJob {

	public InitNotifications () : base () {
		AddDependency (typeof(InitCYTATEC));
		AddDependency (typeof(InitWaitForTitleScreen));
	}

	public override void Perform() {
		Platform.NotificationsManager.Init( OnComplete);
	}
}
