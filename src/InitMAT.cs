using UnityEngine;
using MATSDK;
using Platform;
using utils;

public class InitMAT : BatchJob {

	private const string ADVERTISER_ID = "YOUR_ADVERTISER_ID";
	private const string APP_ID	= "YOUR_APP_ID";
	private const string CONVERSION_KEY	= "YOUR_CONVERSION_KEY";
	private const string PREF_MAT_EXISTING_USER = "mat.user.exists";

	public InitMAT() {
		AddDependency(typeof(InitCYTATEC));
	}

	/// <summary>
	/// Static, so a new InitMAT in a later batch skips SDK setup but still completes.
	/// </summary>
	private static bool isInitialized = false;
	public override void Perform() {
		if (!isInitialized)
		{	
			MATBinding.Init(ADVERTISER_ID, CONVERSION_KEY);

			// SW has been around for a while, so registered users will not have the new flag yet.
			if ( PlayerPrefs.HasKey("registered") || PlayerPrefs.HasKey(PREF_MAT_EXISTING_USER) )
			{
				MATBinding.SetExistingUser(true);
			}

			// This tells MAT we've created a flare user and it should associate that with this mobile user.
			MATBinding.SetUserId(FlareTracking.user_id);

			// Once we set this key, we should leave it alone from now on. 
			PlayerPrefs.SetInt(PREF_MAT_EXISTING_USER, 1);

			// Measures only after the existing-user flag and user id are set.
			MATBinding.MeasureSession();
			isInitialized = true;
		}

		// Runs on both paths, so the batch never waits on this job.
		OnComplete();
	}
}
