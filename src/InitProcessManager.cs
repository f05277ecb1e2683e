using UnityEngine;
using Engine;

public class InitProcessManager: utils.BatchJob {

	public InitProcessManager () : base () { }

	public override void Perform() {
		ProcessManager.Init( OnProcessManagerReady);
	}

	/// <summary>
	/// The data passed back is ignored; readiness is all that matters here.
	/// </summary>
	private void OnProcessManagerReady(System.Object data){
		// The game's clock follows the process manager's pauses and resumes.
		GlobalTime.Init();
		OnComplete();
	}
}
