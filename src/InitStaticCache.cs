/*
 * Once asset bundles and templates are ready, requests every cache-list entry from the template or
 * texture cache and completes synchronously.
 */
using settings;

public class InitStaticCache: utils.BatchJob {

	public InitStaticCache () : base () {
		AddDependency(typeof(InitAssetBundles));
		AddDependency(typeof(InitTemplates));
	}

	public override void Perform () {
		foreach (StaticCacheSettings.CacheInfo cacheInfo in StaticCacheSettings.CacheList) {
			// Return values are discarded, and asset types other than Prefab and Texture are
			// skipped.
			switch (cacheInfo.Type) {
				case StaticCacheSettings.AssetType.Prefab:
					utils.TemplateCache.getTemplate(cacheInfo.URL);
					break;
				case StaticCacheSettings.AssetType.Texture:
					utils.TextureCache.getTexture(cacheInfo.URL);
					break;
			}
		}
		OnComplete ();
	}
}
