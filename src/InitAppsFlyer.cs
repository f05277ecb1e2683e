using Platform;
using utils;

/// <summary>
/// Tells the ad attribution service (AppsFlyer) of the launch, for the tracked user.
/// </summary>
public class InitAppsFlyer : BatchJob {

	private const string DEV_KEY = "YOUR_DEV_KEY";
	private const string APP_ID = "YOUR_APP_ID";

	public InitAppsFlyer () : base () {
		// FlareTracking's user is set as the session starts.
		AddDependency (typeof (InitCYTATEC));
	}

	public override void Perform() {
		AppsFlyer.setAppsFlyerKey(DEV_KEY);
		AppsFlyer.setAppID(APP_ID);
		AppsFlyer.setCustomerUserID(FlareTracking.user_id);
		AppsFlyer.trackAppLaunch();
		OnComplete();
	}
}
