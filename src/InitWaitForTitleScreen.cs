/*
 * Completes only when TitleInstance invokes OnStart; Perform itself does nothing.
 */
using UnityEngine;

public class InitWaitForTitleScreen : utils.BatchJob {

	public InitWaitForTitleScreen () : base () {
		TitleInstance.OnStart = OnComplete; 
	}

	public override void Perform() {
	}
}
