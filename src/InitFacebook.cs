using UnityEngine;
using utils;

/// <summary>
/// Starts the Facebook SDK; the game goes on whether the player is signed in to Facebook or not.
/// </summary>
public class InitFacebook : BatchJob {

	public InitFacebook () : base () {
		AddDependency (typeof (InitCYTATEC));
	}

	public override void Perform() {
		FB.Init(OnInitComplete);
	}

	private void OnInitComplete() {
		Debug.Log("[InitFacebook] " + (FB.IsLoggedIn ? "signed in" : "signed out"));
		OnComplete();
	}
}
