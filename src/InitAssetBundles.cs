using System.Collections.Generic;
using assets;
using battlelogic;
using UnityEngine;
using utils;

/// <summary>
/// Downloads the asset bundles of the config before the game starts (the transient ones are
/// downloaded when they are used) and tells the progress callback the part of them loaded.
/// </summary>
public class InitAssetBundles : BatchJob {

	public delegate void OnProgress(float progress);

	OnProgress m_onProgress;

	public int bundlesLoaded;
	public int bundlesTotal;

	public InitAssetBundles(OnProgress onProgress) {
		// The bundles and their revisions are listed in the config.
		AddDependency(typeof(InitConfig));
		m_onProgress = onProgress;
	}

	public override void Perform() {
		title.ProgressBar.SegmentLoading = Localizer.lookup("internal", "initAssetBundles");
		List<string> bundles = new List<string>();
		foreach (string bundle in ConfigManager.Assets.Keys) {
			if (!AssetBundles.transient(bundle) && !AssetBundles.Instance.isBundleLoaded(bundle)) {
				bundles.Add(bundle);
			}
		}
		bundlesLoaded = 0;
		bundlesTotal = bundles.Count;
		if (bundlesTotal == 0) {
			OnBundlesLoaded();
			return;
		}
		m_onProgress(0);
		foreach (string bundle in bundles) {
			AssetDownloadModule.Load(AssetBundles.getURL(bundle), OnBundleLoaded, bundle);
		}
	}

	void OnBundleLoaded(AssetBundle bundle, object key) {
		AssetBundles.Instance.addBundle((string)key, bundle);
		bundlesLoaded++;
		m_onProgress((float)bundlesLoaded / bundlesTotal);
		if (bundlesLoaded == bundlesTotal) {
			OnBundlesLoaded();
		}
	}

	void OnBundlesLoaded() {
		m_onProgress(1);
		title.ProgressBar.segmentComplete(0);
		AssetBundles.ready = true;
		OnComplete();
	}
}
