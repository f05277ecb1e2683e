/*
 * After Play Game Services, initialises RecordVideoManager and completes synchronously.
 */
using Platform;
using UnityEngine;

public class InitVideoRecording: utils.BatchJob {

	public InitVideoRecording () : base () {
		AddDependency( typeof(InitPlayGameServices));
	}

	public override void Perform() {
		RecordVideoManager.init();
		OnComplete();
	}
}
