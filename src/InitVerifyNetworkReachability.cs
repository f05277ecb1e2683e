/*
 * Shows the fatal no-network screen and never completes when offline; otherwise completes at once.
 */
using UnityEngine;


public class InitVerifyNetworkReachability: utils.BatchJob {

	public InitVerifyNetworkReachability () : base () {
	}

	public override void Perform() {
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			UI.Fatals.NoNetworkAccess();
		}
		else {
			OnComplete();
		}
	}
}
