using metaMap;
using System.Collections.Generic;
using UnityEngine;
using metaMap.zone;
using settings;

public class MetaMapManager : MonoBehaviour 
{
	public class SectorData
	{
		public Vector2 Position;
		public SectorAI AI;
		public GameObject Object;
		public GameObject Marker;
		public int Id;

		public delegate void onModelEvent(GameObject model);
		private Dictionary<string, string> m_currentUrls;
		private onModelEvent m_onModelLoaded;
		private float m_scale;
		private Color m_outlineColor;

		public SectorData()
		{
			m_currentUrls = new Dictionary<string, string> { { MetaMapManager.MODEL_2D, null }, { MetaMapManager.MODEL_3D, null } };
		}

		public void setModel(string url, string modelType, Color fillColor, Color outlineColor, float scale, onModelEvent onLoaded)
		{
			m_outlineColor = outlineColor;
			m_onModelLoaded = onLoaded;
			m_scale = scale;

			if (url != m_currentUrls[modelType])
			{
				var model = utils.UnityUtils.getTransform(Object, modelType);
				if (model != null)
				{
					GameObject.Destroy(model.gameObject);
				}

				if (url != null && url.Length > 0)
				{
					utils.TemplateCache.getTemplate(new ResourceLoader.LoadData<GameObject>
					{
						Url = url,
						UserData = modelType,
						onAssetLoaded = onModelLoaded
					});
				}

				m_currentUrls[modelType] = url;
			}
			else
			{
				setColor();

				if (m_onModelLoaded != null)
				{
					var modelTransform = utils.UnityUtils.getTransform(Object, modelType);
					if (modelTransform != null)
					{
						m_onModelLoaded(modelTransform.gameObject);
					}
				}
			}
		}

		public void activate(MetaMapManager manager, string stateData)
		{
			Marker = manager.CreateNavigationMarker(Object);
			AI.activate(stateData);
		}

		public void dispose()
		{
			GameObject.Destroy(Object);

			if (Marker != null)
			{
				GameObject.Destroy(Marker);
			}

			Object = null;
			Marker = null;
			AI = null;
		}

		private void onModelLoaded(GameObject asset, object data)
		{
			var modelType = (string)((ResourceLoader.LoadData<GameObject>)data).UserData;
			var obj = (GameObject)GameObject.Instantiate(asset);
			obj.name = modelType;
			obj.transform.parent = Object.transform;
			obj.transform.position = Vector3.zero;
			obj.transform.rotation = Quaternion.identity;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one * m_scale;

			if (modelType == MODEL_2D)
			{
				obj.AddComponent<Sector2DBehaviour>();
			}
			else if (modelType == MODEL_3D)
			{
				obj.AddComponent<Sector3DBehaviour>();
			}

			var scanning = obj.GetComponentInChildren<SectorScanningBehaviour>();
			if (scanning != null)
			{
				scanning.SectorID = Id;
			}

			setColor();

			if (m_onModelLoaded != null)
			{
				m_onModelLoaded(obj);
			}
		}

		private void setColor()
		{
			if(Marker!=null) {
				if(m_outlineColor == SectorState.OWNED_OUTLINE) {
					Marker.SetActive(false);
				} else {
					Marker.SetActive(true);
					Marker.renderer.material.color = m_outlineColor;
				}
			}

			foreach (Transform child in Object.transform)
			{
				if (child.name == MODEL_2D)
				{
					child.GetComponent<Sector2DBehaviour>().SetColor(m_outlineColor);
				}
			}
		}
	}

	public const string MODEL_2D = "Model2D";
	public const string MODEL_3D = "Model3D";
	
	public const int NumHexesWidth = 120; //120
	public const int NumHexesHeight = 14; //14

	private const float HEIGHT_CAP	  	   = 49f;
	private const float NUM_TEMPERATE_ZONES = 8f;

	private List<SectorData> 		m_sectorData;
	private GameObject 				m_sectorStampTemplate;
	private GameObject 				m_sectorStampTemperateTemplate;
	private GameObject 				m_baseTemplate;
	private GameObject				m_sectors;
	private GameObject				m_temperateRoot;
	private GameObject				m_terrainRoot;
	private GameObject				m_navigationRoot;
	private GameObject				m_navigationPlanet;
	private static Texture2D		m_texture2D;
	private static Texture2D		m_textureComposite2D;
	private Camera					m_cameraTerrain;
	private int						m_terrainPixelWidth;
	private int						m_terrainPixelHeight;
	private float 					m_radius 			= 1f;
	public  float 					SectorScale 		= 1f;
	public static MetaMapManager 	Instance = null;
	
//*************************************************************************************

	public static Camera		    NavigationCamera;
	public static GameObject	    NavigationRoot;

	public static Texture PlanetTexture
	{
		get  
		{
			return m_texture2D;
		}
	}

	public static Texture PlanetTextureComposite
	{
		get
		{
			return m_textureComposite2D;
		}
	}

	public float Radius
	{
		get
		{
			return m_radius;
		}
		set
		{
			m_radius = value;
		}
	}
	
//*************************************************************************************

	public static void fadeoutSector(int sectorId) {
		GameObject sector = Instance.sectorObject(sectorId);
		if(sector!=null) {
			Transform model = utils.UnityUtils.getTransform(sector, MetaMapManager.MODEL_3D);
			if(model!=null) {
				model.SendMessage("OnFadeOut");
				foreach (Transform child in model)
				{
					if (child != null) {
						child.SendMessage("OnFadeOut", SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
	
	private void Awake()
	{
		Instance = this;

		m_sectorData        = new List<SectorData>();
		m_terrainPixelWidth = InitQualitySettings.UseHighMemoryRenderTextures ? 4096 : 2048;
		m_terrainPixelHeight= InitQualitySettings.UseHighMemoryRenderTextures ? 2048 : 1024;

		utils.TemplateCache.getTemplate(new ResourceLoader.LoadData<GameObject>
		{
			Url             = "Meta2/ScenePrefabs/SectorStampTemperate",
			onAssetLoaded   = onSectorStampTemperateLoaded
		});

		utils.TemplateCache.getTemplate(new ResourceLoader.LoadData<GameObject>
		{
			Url             = "Meta2/ScenePrefabs/SectorTerrainStamp",
			onAssetLoaded   = onSectorTerrainStampLoaded
		});

		utils.TemplateCache.getTemplate(new ResourceLoader.LoadData<GameObject>
		{
			Url 			= "Meta2/Prefabs/SectorBase",
			onAssetLoaded 	= onSectorBaseLoaded
		});

		GameObject cameraObject = GameObject.Find("NavigationCamera");
		if (cameraObject != null) 
		{
			NavigationCamera = cameraObject.GetComponent<Camera>();
		}
		
		var overlayTransform = utils.UnityUtils.getTransform(UIRoot.list[0].gameObject, "NavigationOverlay");
		if (overlayTransform != null)
		{
			NavigationRoot = overlayTransform.gameObject;
		}
	}

	private void onSectorStampTemperateLoaded(GameObject asset, object data)
	{
		m_sectorStampTemperateTemplate = asset;
		tryLoad();
	}

	private void onSectorTerrainStampLoaded(GameObject asset, object data)
	{
		m_sectorStampTemplate = asset;
		tryLoad();
	}

	private void onSectorBaseLoaded(GameObject asset, object data)
	{
		m_baseTemplate = asset;
		tryLoad();
	}

	void Start () 
	{
		useGUILayout = false;
	}

	public void addSector(Vector2 position, int id)
	{
		var data = new SectorData
		{
			Position = position,
			Id       = id
		};
		
		m_sectorData.Add(data);
		
		if(MetaMapZoneManager.Instance != null){
			MetaMapZoneManager.Instance.RegisterSector(data);
		}
	}

	public void activateSector(int id, string stateData)
	{
		SectorData sector = getSectorData(id);

		if (sector != null)
		{
			sector.activate(this, stateData);
			MetaMapZoneManager.Instance.AddSector(sector);
		}
	}

	public void deactivateSector(int id)
	{
		SectorData sector = getSectorData(id);

		if (sector != null)
		{
			sector.dispose();
			m_sectorData.Remove(sector);
		}
	}

	public Vector2 sectorPosition(int id)
	{
		var sector = getSectorData(id);
		
		if (sector != null)
		{
			return sector.Position;
		}

		return Vector2.zero;
	}

	public GameObject sectorObject(int id)
	{
		var sector = getSectorData(id);

		if (sector != null)
		{
			return sector.Object;
		}

		return null;
	}

	public void setModel(int id, string url, string modelType, Color fillColor, Color outlineColor, SectorData.onModelEvent onModelLoaded)
	{
		var sector = getSectorData(id);

		if (sector != null)
		{
			sector.setModel(url, modelType, fillColor, outlineColor, SectorScale, onModelLoaded);
		}
	}

	public bool loaded()
	{
		return m_sectorStampTemplate != null && m_sectorStampTemperateTemplate != null && m_baseTemplate != null;
	}

	public void preInit()
	{
		m_temperateRoot     = GameObject.Find("TemperateRoot");
		m_terrainRoot       = GameObject.Find("TerrainRoot");
		m_sectors           = new GameObject("Sectors");

		m_texture2D         = new Texture2D(m_terrainPixelWidth, m_terrainPixelHeight, TextureFormat.RGB24, false);
		m_cameraTerrain     = m_terrainRoot.GetComponentInChildren<Camera>();

		//Nav sphere data
		m_navigationRoot    = GameObject.Find("NavigationRoot");
		if (m_navigationRoot != null)
		{
			m_navigationPlanet = utils.UnityUtils.getTransform(m_navigationRoot, "NavigationPlanet").gameObject;
		}
	}

	public void init()
	{
		CompositeTerrain();

		if (m_navigationRoot != null)
		{
			//This will the show the navigation sphere
			MetamapNavigationBehaviour nav = m_navigationRoot.GetComponent<MetamapNavigationBehaviour>();
			nav.Init();
		}
	
		GameObject cube = GameObject.Find("Terrain");
		if (cube != null) {
			Material m = cube.renderer.material;
			m.SetTexture("_CompositeTex", PlanetTexture);
		}

		if (MetaMapZoneManager.Instance != null)
		{
			MetaMapZoneManager.Instance.PostInit();
			rendering.FullScreenFade.DestroyAllFades();
			rendering.FullScreenFade.FadeIn(0.4f, true);        
		}        

		if (m_navigationRoot != null)
		{
			m_navigationRoot.GetComponent<MetamapNavigationBehaviour>().SetActive(false);
		}
	}

	private void CompositeTerrain()
	{
		RenderTexture renderTexture = new RenderTexture(m_terrainPixelWidth, m_terrainPixelHeight, 0, RenderTextureFormat.ARGB32);
		renderTexture.wrapMode      = TextureWrapMode.Repeat;
		renderTexture.generateMips  = true;
		renderTexture.useMipMap     = true;

		m_cameraTerrain.targetTexture = renderTexture;

		foreach (var sector in m_sectorData)
		{
			int x = (int)(sector.Position.x);
			int y = (int)(sector.Position.y);

			CreateSector(x, y, sector);

			var template = settings.MetaMap.getSector(sector.Id);
			var zone     = settings.MetaMap.getZone(sector.Id);
			float terrain = zone.Terrain / NUM_TEMPERATE_ZONES + (1f / (MetaMapManager.NUM_TEMPERATE_ZONES * 2f));

			//Fractal terrain bits
			UpdateTerrainTex(x, y, terrain, template);

			foreach(var decal in zone.Decals) 
			{
				AddDecal(decal);
			}
		}

		RenderTerrain(renderTexture);
		
		m_temperateRoot.SetActive(false);
		m_terrainRoot.SetActive(false);

		if (!InitQualitySettings.UseOrbHighDetail)
		{
			PreCompositeTerrain(renderTexture);
		}

		renderTexture.DiscardContents();
		renderTexture.Release();
		renderTexture = null;
	}

	private void RenderTerrain(RenderTexture rt)
	{
		RenderTexture.active = rt;
		m_cameraTerrain.Render();
		m_texture2D.ReadPixels(new Rect(0f, 0f, m_terrainPixelWidth, m_terrainPixelHeight), 0, 0);
		m_texture2D.Apply();
		RenderTexture.active = null;
	}

	private void PreCompositeTerrain(RenderTexture rt)
	{
		//Tiled fractals at a higher levle.
		m_textureComposite2D     =  new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
		Material material        =  new Material(ResourceLoader.Load<Shader>("Shaders/PlanetTerrainCompositor"));

		material.SetTexture("_TerrainLookupTableTex", utils.TextureCache.getTexture("Meta2/Textures/TerrainLookupTable"));
		material.SetTexture("_TerrainFractalTileTex", utils.TextureCache.getTexture("Meta2/Textures/TerrainTile"));
		material.SetTexture("_TerrainFractalBase",    m_texture2D);

		Graphics.Blit(null, rt, material);

		if (rt != null && m_texture2D != null)
		{
			RenderTexture.active = rt;
			m_textureComposite2D.ReadPixels(new Rect(0f, 0f, m_texture2D.width, m_texture2D.height), 0, 0);
			m_textureComposite2D.Apply();
			RenderTexture.active = null;
		}
	}

    private void tryLoad()
	{
		if (loaded())
		{
			if (metaMap.MetaMapDispatcher.Instance != null && metaMap.MetaMapDispatcher.Instance.OnMapLoaded != null)
			{
				metaMap.MetaMapDispatcher.Instance.OnMapLoaded();
			}
		}
	}
	
	/**********************************************************************/

	/*
	 * Super-lame way to find an arbitrary sector's data.  But, we don't get
	 * so bent out of shape with lames here.
	 * 
	 */
	private SectorData getSectorData(int id)
	{
		foreach (var sector in m_sectorData)
		{
			if (sector.Id == id)
			{
				return sector;
			}
		}

		return null;
	}


	/**********************************************************************/
	// NAVIGATION
	/**********************************************************************/

	public void SetNavMarker(int sectorID, Color color, bool visible)
	{
		var data = getSectorData(sectorID);
		if (data == null || data.Marker == null) return;
		data.Marker.SetActive(visible);
		data.Marker.renderer.material.color = color;
	}

	/**********************************************************************/

	void OnDestroy () 
	{
		m_sectorData.Clear();
		m_sectorStampTemplate          = null;
		m_sectorStampTemperateTemplate = null;
		m_baseTemplate                 = null;
		m_sectors                      = null;
		m_temperateRoot                = null;
		m_terrainRoot                  = null;
		m_texture2D                    = null;
		m_textureComposite2D           = null;
		m_cameraTerrain                = null;
		m_sectors                      = null;
		m_sectorData                   = null;
		Instance                       = null;

	}
	
	/**********************************************************************/
	
	public static void WorldPositionFromHex(int x, int y, out Vector3 position, out Quaternion rotation)
	{
		WorldPositionFromHex(x,y,1f,out position,out rotation);
	}

	public static void WorldPositionFromHex(int x, int y, float radiusMultiplier, out Vector3 position, out Quaternion rotation)
	{
		float theta = (NumHexesWidth - x) * 3f;
		float phi   = y * 3.5f - 24.5f; // Add a 24.5f offset to the height

#if PLATFORM_WIN8
		float phiOffset = MetaMapManager.IsOdd(x) ? 0f : 1.5f;
#else
		float phiOffset = MetaMapManager.IsOdd(x) ? 0f : 1.75f;
#endif
		WorldPositionFromThetaPhi(theta, phi, phiOffset, radiusMultiplier, out position, out rotation);
	}

	public static void WorldPositionFromThetaPhi(float theta, float phi, float phiOffset, float radiusMultiplier, out Vector3 position, out Quaternion rotation)
	{
		Quaternion thetaQ = Quaternion.AngleAxis(theta                    , Vector3.up);
		Quaternion phiQ   = Quaternion.AngleAxis(phi - phiOffset, Vector3.right);

		rotation      = thetaQ * phiQ;
		Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);

		position      = trs.MultiplyVector(Vector3.forward * radiusMultiplier);
	}
	
	private void CreateSector (int x, int y, SectorData sectorData)
	{
		Vector3 position;
		Quaternion rotation;
		WorldPositionFromHex(x, y, m_radius, out position, out rotation);

		var go = (GameObject)GameObject.Instantiate(m_baseTemplate, position, rotation);
		go.name = "Sector X:" + x + " Y:" + y;
		go.transform.parent = m_sectors.transform;

		sectorData.Object = go;

        GameObject labelAnchor = new GameObject();
        labelAnchor.name = "LabelAnchor";
        labelAnchor.transform.parent        = go.transform;
        labelAnchor.transform.localPosition = Vector3.zero;
        labelAnchor.transform.localRotation = Quaternion.identity;
        labelAnchor.transform.localScale    = Vector3.one;

		var ai = go.AddComponent<SectorAI>();
		ai.init(sectorData.Id);
		sectorData.AI = ai;

		go.transform.localScale = Vector3.one;
	}

	private GameObject CreateNavigationMarker(GameObject sector)
	{
		if (m_navigationPlanet == null) return null;

		var cacheTemplate = utils.TemplateCache.getTemplate("Meta2/Prefabs/NavigationMarker");
		Quaternion rotation = Quaternion.AngleAxis(180f, Vector3.up) * Quaternion.AngleAxis(90f, Vector3.right) * sector.transform.localRotation;
		Matrix4x4 trs = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
		
		GameObject go       = (GameObject)GameObject.Instantiate(cacheTemplate);
		go.name             = sector.name;
		go.transform.parent = m_navigationPlanet.transform;			
		go.transform.localPosition = trs.MultiplyVector(Vector3.forward * 0.1f);
		go.transform.localRotation = rotation;
		go.transform.localScale    = Vector3.one*1.1f;
		go.gameObject.layer        = LayerMask.NameToLayer("navigationUI");
		utils.UnityUtils.SetRenderQueue(go, 3003, false);
		go.SetActive(false);
		return go;
	}

	/**********************************************************************/
	
	Vector3 CoordToUV (int x, int y)
	{
		// Offset
		float o = MetaMapManager.IsOdd(x) ? 0.0f : 0.5f / MetaMapManager.NumHexesHeight;
		
		// Normalize coordinates to [0, 1]
		Vector3 v = Vector3.zero;
		v.x = (float)(MetaMapManager.NumHexesWidth - x) / (float)MetaMapManager.NumHexesWidth;
		v.y = (float)y / (float)MetaMapManager.NumHexesHeight;
		v.y -= o;
		
		// Normalize coordinates to [-1, 1]
		v *= 2.0f;
		v -= Vector3.one;
		v.y *= 0.4f;
		v.x *= m_cameraTerrain.aspect;
		v.x += 10f;
		return v;
	}

	/**********************************************************************/
	
	private void UpdateTerrainTex (int x, int y, float temperateIndex, settings.MetaMap.Sector template)
	{
		Vector3   size = Vector3.one;
		GameObject go = null;
		bool customTerrain = false;

		if (template.TerrainTemplate != null)
		{
			GameObject customTemplate = utils.TemplateCache.getTemplate(template.TerrainTemplate);
			if (customTemplate != null)
			{
				go = (GameObject)GameObject.Instantiate(customTemplate, CoordToUV(x, y), Quaternion.identity);
				customTerrain = true;
			}
		}

		if (!customTerrain)
		{
			go = (GameObject)GameObject.Instantiate(m_sectorStampTemplate, CoordToUV(x, y), Quaternion.identity);
		}

		utils.UnityUtils.SetLayer(go, LayerMask.NameToLayer("sectorTerrain"));
		go.transform.parent = m_terrainRoot.transform;
		go.transform.localScale = size * SectorScale * 1.5f;

		GameObject temperateStamp = (GameObject)GameObject.Instantiate(m_sectorStampTemperateTemplate, CoordToUV(x, y), Quaternion.AngleAxis(180f, Vector3.up));
		utils.UnityUtils.SetLayer(temperateStamp, LayerMask.NameToLayer("sectorTerrain"));
		temperateStamp.transform.parent = m_temperateRoot.transform;

		if (template.TemperateScalar == 0)
		{
			temperateStamp.transform.localScale = size * SectorScale * 2.2f;
		}
		else
		{
			temperateStamp.transform.localScale = size * SectorScale * template.TemperateScalar;
		}
		
		temperateStamp.renderer.material.color = new Color(temperateIndex, temperateIndex, temperateIndex, 1f);
	}

	private void AddDecal(settings.MetaMap.ZoneDecal decal)
	{
		GameObject decalTemplate = utils.TemplateCache.getTemplate(decal.Prefab);
		if (decalTemplate != null)
		{
			GameObject go = (GameObject)GameObject.Instantiate(decalTemplate, CoordToUV((int)decal.Position.x, (int)decal.Position.y), Quaternion.AngleAxis(180f, Vector3.up));
			utils.UnityUtils.SetLayer(go, LayerMask.NameToLayer("sectorTerrain"));
			go.transform.parent = m_terrainRoot.transform;
			go.transform.localScale = Vector3.one * SectorScale * 1.5f;
		}
	}

	/**********************************************************************/
	
	/*
	 * Math Likey!
	 * 
	 * inputs - <value> to evaluate as odd/!odd
	 * outputs - Returns true if input value is odd
	 */
	public static bool IsOdd(int value)
	{
		return value % 2 != 0;
	}
}
