/*
 * Drives startup from the loading scene. Start resets state, builds the layer manager and NGUI
 * setup, then adds every init job to one Batch and starts it. The batch's completion callback
 * clears the static batch references and sets the flag that isInitComplete returns. While init is
 * unfinished, trackInit re-posts itself through the process manager to report elapsed time and
 * bundle progress.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;
using Platform;
using rendering;

public class LoadingInstance : MonoBehaviour
{
	static Batch m_init;
	static InitAssetBundles m_assetInit;
	static Engine.LayerManager m_layerManager;
	private static bool m_initComplete = false;

	// Instance must be in the awake() function when NGUI is initialized
	// or the layers will be reset on non-primary cameras overwriting legit stuff.
	void Awake ()
	{
		NGUIUtils.Awake();
	}

	void Start()
	{		
		// Sleep stays disabled during loading; isInitComplete restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 60;
		m_initComplete = false;
		if (m_assetInit != null)
		{
			m_assetInit = null;
		}
			
		MemoryManager.init();
		m_layerManager = new Engine.LayerManager();
		NGUIUtils.AppInit();
		NGUIUtils.SceneInit();

		m_init = new Batch("init");
		m_init.onComplete = OnGameInitComplete;
		m_init.AddJob(new InitVerifyNetworkReachability());
		m_init.AddJob(new InitQualitySettings());
		m_init.AddJob(new InitProcessManager());
		m_init.AddJob(new InitEnvironments());
		m_init.AddJob(new InitGameCenter());
		m_init.AddJob(new InitPlayGameServices());
		m_init.AddJob(new InitVideoRecording());
		m_init.AddJob(new InitConfig());
		// This job is also kept in a static field so trackInit can read bundle counts while the
		// batch runs; OnGameInitComplete clears it.
		m_init.AddJob(m_assetInit = new InitAssetBundles(TitleInstance.OnAssetLoadProgress));
		m_init.AddJob(new InitLocalizer());
		m_init.AddJob (new InitManifest ());
		m_init.AddJob(new InitShop());
		m_init.AddJob(new InitCYTATEC());
		m_init.AddJob(new InitTemplates());
		m_init.AddJob(new InitUser());
		m_init.AddJob(new InitInbox());
		m_init.AddJob (new InitNotifications ());
		m_init.AddJob(new InitAppsFlyer());
		m_init.AddJob(new InitMAT());
		m_init.AddJob(new InitFacebook());
		m_init.AddJob(new InitChatSystem());
		m_init.AddJob(new InitFriends());
		m_init.AddJob(new InitStaticCache());
		m_init.AddJob(new InitWaitForTitleScreen());
		m_init.Start();		

		Engine.ProcessManager.setOnBack(onBackButton);
	}

	public static bool isInitComplete()
	{
		// Every call, not just the one after completion, also restores the sleep timeout that
		// Start disabled.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		return m_initComplete;
	}

	/// <summary>
	/// The cast happens before the division, so whole seconds are reported: 2500 ms reports 2.
	/// </summary>
	void OnGameInitComplete(long initDurationMs)
	{
		m_init = null;
		m_assetInit = null;
		m_initComplete = true;

		// Track the accumulated init load time.
		StatsManager.count("init_seconds", (int)initDurationMs / 1000);
	}

	void OnLogoControllerComplete()
	{
		FullScreenFade.FadeOut("TitleScene", 0.4f, true);
	}

	void OnDestroy()
	{
		m_layerManager.dispose();
		m_layerManager = null;
		NGUIUtils.Dispose();
	}

	void onBackButton(object data)
	{
		Engine.ProcessManager.DefaultOnBack(null);
	}

	public static void trackInit(object data)
	{
		if(!m_initComplete)
		{
			// For example, 4500 ms elapsed gives seconds_elapsed 4; bundles_loaded stays 0 unless
			// the asset job reference is set.
			Dictionary<string,object> extraData = new Dictionary<string,object>{
				{"seconds_elapsed", (int)m_init.elapsedTimeMilliseconds/1000}, 
				{"bundles_loaded", 0}};

			if (m_assetInit != null)
			{
				extraData["bundles_loaded"] = m_assetInit.bundlesLoaded;				
				extraData["bundles_total"] = m_assetInit.bundlesTotal;
			}

			if (UI.SplashScreenController.getProgressPercent() > 0)
			{
				extraData["progress_percent"] = UI.SplashScreenController.getProgressPercent();
			}

			FlareTracking.track_event("init_progress", extraData, true);
			// Re-posts itself every 2 seconds, so reporting continues until m_initComplete becomes
			// true.
			Engine.ProcessManager.instance.addCallback(2f, trackInit, null);
		}
	}
}
