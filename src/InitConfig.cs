using utils;

// Loads the game's config (downloaded for the manifest's revision, or from the cache) as a batch
// job. The templates are parsed from it by InitTemplates.
public class InitConfig : BatchJob {

	int m_retries;

	public InitConfig() {
		// The config's file name carries the manifest's revision.
		AddDependency(typeof(InitManifest));

		m_retries = 3;
	}

	public override void Perform() {
		title.ProgressBar.SegmentLoading = Localizer.lookup("internal", "initConfig");
		TitleInstance.OnAssetLoadProgress(0);

		ConfigManager.OnConfigReady = OnConfigReady;
		ConfigManager.OnConfigFailure = OnConfigFailure;
		ConfigManager.init();
	}

	protected void OnConfigReady() {
		TitleInstance.OnAssetLoadProgress(1);
		ConfigManager.OnConfigReady = null;
		ConfigManager.OnConfigFailure = null;
		OnComplete();
	}

	protected void OnConfigFailure() {
		// Failures one and two download again; the third shows the fatal.
		if (--m_retries > 0) {
			ConfigManager.init();
		} else {
			ConfigManager.OnConfigReady = null;
			ConfigManager.OnConfigFailure = null;
			StatsManager.init_failed(GetType().Name);
			UI.Fatals.NoNetworkAccess();
		}
	}
}
