using UnityEngine;
using title;

/// <summary>
/// The title screen's root behaviour: tells the init batch when the title screen has started,
/// shows what is loading, and once the batch is complete loads the home base, over which it stays
/// until the base is built.
/// </summary>
public class TitleInstance : MonoBehaviour
{
	public delegate void OnEvent();

	/// <summary>
	/// Called once, when the title screen starts.
	/// </summary>
	public static OnEvent OnStart;

	static TitleInstance m_instance;
	UILabel m_label;
	bool m_loadingWorld;

	void Awake()
	{
		m_instance = this;
	}

	void Start()
	{
		GameObject label = new GameObject("Label Loading");
		label.transform.parent = transform;
		m_label = label.AddComponent<UILabel>();
		OnAssetLoadProgress(0);

		OnEvent start = OnStart;
		OnStart = null;
		if (start != null)
		{
			start();
		}
	}

	void Update()
	{
		if (!m_loadingWorld && LoadingInstance.isInitComplete())
		{
			m_loadingWorld = true;
			DontDestroyOnLoad(gameObject);
			loading.AsyncSceneLoader.load(world.LoadSceneInstance.WORLD_SCENE);
		}
	}

	void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	/// <summary>
	/// The game is loaded: the title screen goes.
	/// </summary>
	public static void complete()
	{
		if (m_instance != null)
		{
			Destroy(m_instance.gameObject);
		}
	}

	public static bool isActive()
	{
		return m_instance != null;
	}

	/// <summary>
	/// Shows the loading segment with the part of it loaded (0 to 1), while the title screen is up.
	/// </summary>
	public static void OnAssetLoadProgress(float progress)
	{
		if (m_instance != null && m_instance.m_label != null)
		{
			string segment = ProgressBar.SegmentLoading ?? string.Join(", ", ProgressBar.Batch.Running);
			m_instance.m_label.text = segment + " " + Mathf.RoundToInt(progress * 100) + "%";
		}
	}
}
