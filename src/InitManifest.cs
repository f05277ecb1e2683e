using utils;

// Loads up the manifest as a batch job.
public class InitManifest : BatchJob {
	public const int LOADING_SEGMENT_COUNT = 1;

	int m_retries;

	public InitManifest() {
		// The batch runs this only after environments, process manager and the reachability check
		// have finished.
		AddDependency(typeof(InitEnvironments));
		AddDependency(typeof(InitProcessManager));
		AddDependency(typeof(InitVerifyNetworkReachability));

		m_retries = 3;
	}

	public override void Perform() {
		
		title.ProgressBar.SegmentLoading = Localizer.lookup("internal", "initManifest");
		TitleInstance.OnAssetLoadProgress(0);

		ManifestManager.OnManifestReady += OnManifestReady;
		ManifestManager.OnManifestFailure += OnManifestFailure;
		ManifestManager.init();	
	}

	protected void OnManifestReady() {
		// Marks the segment done before reporting progress, so the bar reflects the finished step.
		title.ProgressBar.segmentComplete(0); // we have to do this if we're not using the standard asset bundle sizes since it seems to keep 
										// the property cached... (moreso this is tracking loading progress than anything)
		TitleInstance.OnAssetLoadProgress(0);
		// The events are reached through the class, so handlers outlive this job; remove them so
		// later events do nothing here.
		ManifestManager.OnManifestReady -= OnManifestReady;
		ManifestManager.OnManifestFailure -= OnManifestFailure;
		OnComplete();
	}

	protected void OnManifestFailure() {
		// Starting at 3, failures one and two retry and the third shows the fatal, so init runs at
		// most three times.
		if (--m_retries > 0) {
			ManifestManager.init();
		} else {
			ManifestManager.OnManifestReady -= OnManifestReady;
			ManifestManager.OnManifestFailure -= OnManifestFailure;
			StatsManager.init_failed(GetType().Name);
			UI.Fatals.NoNetworkAccess();
		}
	}
}
