/*
 * Starts PlayGameServicesManager once the network, process manager and template jobs are done.
 */
using Platform;
using UnityEngine;

public class InitPlayGameServices: utils.BatchJob {
	public InitPlayGameServices () : base () {
		AddDependency (typeof (InitVerifyNetworkReachability));
		AddDependency (typeof (InitProcessManager));
		AddDependency (typeof (InitTemplates));
	}

	public override void Perform() {
		PlayGameServicesManager.init( OnComplete, onInitFailed, false);
	}

	/// <summary>
	/// A failed init still completes the job, so the batch carries on without these services.
	/// </summary>
	private void onInitFailed (string _message) {
		OnComplete ();
	}
}
