using UnityEngine;
using Engine;
using metaMap;
using metaMap.zone;
using settings;
using utils;
using world;

/// <summary>
/// Root behaviour of the meta map scene (MetaScene2). Once MetaMapManager has its stamps and base
/// prefab in, it builds the map from the config's sectors (settings.MetaMap) and starts each
/// sector's state machine in the state the player's meta data holds for it; it runs the scene's
/// layers, and tells the sectors when the map is paused.
/// </summary>
public class MetaMapInstance : MonoBehaviour
{
	public static MetaMapInstance Instance = null;

	private LayerManager m_layerManager;
	private bool m_built;
	private bool m_applicationPaused;

	private void Awake()
	{
		Instance = this;
		NGUIUtils.Awake();
	}

	private void Start()
	{
		NGUIUtils.SceneInit();
		UnityUtils.SceneInit();

		useGUILayout = false;
		m_layerManager = new LayerManager();
	}

	/// <summary>
	/// The sectors' state machines stand still until the map is built, and while the application
	/// is paused.
	/// </summary>
	public bool Paused()
	{
		return !m_built || m_applicationPaused;
	}

	private void OnApplicationPause(bool paused)
	{
		m_applicationPaused = paused;
	}

	private void Update()
	{
		// MetaMapManager loads its templates from its own Awake; the map waits for them.
		if (!m_built && MetaMapManager.Instance != null && MetaMapManager.Instance.loaded())
		{
			build();
		}

		m_layerManager.update(Time.deltaTime);
	}

	private void build()
	{
		m_built = true;

		MetaMapManager manager = MetaMapManager.Instance;
		MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);

		manager.preInit();

		foreach (MetaMap.Sector sector in MetaMap.Sectors.Values)
		{
			manager.addSector(sector.Position, sector.Id);
		}

		if (MetaMapZoneManager.Instance != null)
		{
			MetaMapZoneManager.Instance.BakeZones();
		}

		manager.init();

		foreach (MetaMap.Sector sector in MetaMap.Sectors.Values)
		{
			manager.activateSector(sector.Id, metaData.getSectorState(sector.Id));
		}

		turnToStartingZone(metaData);
		MetaMapDispatcher.statusUpdated();

		// The map is built: the meta scene has loaded.
		if (UI.UIDispatcher.Instance != null && UI.UIDispatcher.Instance.OnMetaSceneLoaded != null)
		{
			UI.UIDispatcher.Instance.OnMetaSceneLoaded();
		}
	}

	/// <summary>
	/// When the map was entered to show a zone (a challenge's "show me"), the planet is turned so
	/// that the zone's first sector faces the camera; the request is used up.
	/// </summary>
	private void turnToStartingZone(MetaData metaData)
	{
		if (metaData.StartingZone < 0)
		{
			return;
		}

		foreach (MetaMap.Sector sector in MetaMap.Sectors.Values)
		{
			if ((sector.Id >> 16) == metaData.StartingZone)
			{
				GameObject sectorObject = MetaMapManager.Instance.sectorObject(sector.Id);
				if (sectorObject != null && MetaCamera.Instance != null)
				{
					MetaCamera.Instance.lookAt(sectorObject.transform.position, MetaCamera.Instance.CurrentZoom);
				}
				break;
			}
		}

		metaData.StartingZone = -1;
	}

	private void OnDestroy()
	{
		if (m_layerManager != null)
		{
			m_layerManager.dispose();
			m_layerManager = null;
		}

		if (Instance == this)
		{
			Instance = null;
		}
	}
}
