using Platform;

public class InitGameCenter: utils.BatchJob {
	public InitGameCenter () : base () {
		AddDependency (typeof (InitVerifyNetworkReachability));
		AddDependency (typeof (InitProcessManager));
	}

	public override void Perform() {
		GameCenterManager.init( OnComplete, onInitFailed);
	}

	/// <summary>
	/// A failed sign-in still completes the job, so start-up goes on without Game Center.
	/// </summary>
	private void onInitFailed (string _message) {
		OnComplete ();
	}
}
