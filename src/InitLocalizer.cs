/*
 * Initializes the localizer as a batch job that waits for InitManifest. It updates the loading bar
 * and finishes the job when the localizer reports success, retrying on failure before escalating.
 */
using UnityEngine;
using utils;

// Loads up the localizer as a batch job.
public class InitLocalizer : BatchJob {
	public const int LOADING_SEGMENT_COUNT = 1;

	int m_retries;

	public InitLocalizer() {
		AddDependency(typeof(InitManifest));
		m_retries = 3;
	}

	public override void Perform() {
		title.ProgressBar.SegmentLoading = Localizer.lookup("internal", "initLocale");
		TitleInstance.OnAssetLoadProgress(0);

		Localizer.OnComplete += OnLocalizerReady;
		Localizer.OnFailure += OnLocalizerFailure;
		Localizer.init();
	}

	protected void OnLocalizerReady() {
		title.ProgressBar.segmentComplete(0);
		TitleInstance.OnAssetLoadProgress(0);
		Localizer.OnComplete -= OnLocalizerReady;
		Localizer.OnFailure -= OnLocalizerFailure;
		OnComplete();
	}

	protected void OnLocalizerFailure() {
		// Pre-decrementing from 3 retries on the first two failures and takes the fatal path on
		// the third, so init runs at most three times.
		if (--m_retries > 0) {
			Localizer.init();
		} else {
			Localizer.OnComplete -= OnLocalizerReady;
			Localizer.OnFailure -= OnLocalizerFailure;
			StatsManager.init_failed(GetType().Name);
			UI.Fatals.NoNetworkAccess();
		}
	}
}
