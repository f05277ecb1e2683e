using net;
using rpc;
using utils;
using world;

/// <summary>
/// Loads the player's inbox (messages, invasions, replays) from the server once the player is
/// loaded.
/// </summary>
public class InitInbox : BatchJob {

	public InitInbox () : base () {
		AddDependency (typeof (InitCYTATEC));
		AddDependency (typeof (InitUser));
	}

	public override void Perform() {
		ResponsePromise promise = Transaction.inbox(-1, null, null);
		promise.onSuccess = OnInboxSuccess;
		promise.onFailure = OnInboxFailure;
	}

	private void OnInboxSuccess(object data) {
		WorldDispatcher.inboxUpdated(data);
		OnComplete();
	}

	private void OnInboxFailure(int code) {
		StatsManager.init_failed(GetType().Name);
		Logger.Crash("InitInbox failed: code=" + code);
		UI.Fatals.ClientDisabled();
	}
}
