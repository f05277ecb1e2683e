// Stand-in for the AppsFlyer plug-in (ad attribution): no attribution service is reached; the
// keys and the user id are kept and the launch is only logged.
using UnityEngine;

public static class AppsFlyer
{
	public static string DevKey { get; private set; }
	public static string AppId { get; private set; }
	public static string CustomerUserId { get; private set; }

	public static void setAppsFlyerKey(string key)
	{
		DevKey = key;
	}

	public static void setAppID(string appId)
	{
		AppId = appId;
	}

	public static void setCustomerUserID(string userId)
	{
		CustomerUserId = userId;
	}

	public static void trackAppLaunch()
	{
		Debug.Log("[AppsFlyer] launch of user " + CustomerUserId + " (no attribution service)");
	}
}
