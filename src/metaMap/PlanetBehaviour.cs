/*
 * Switches the planet terrain between zone, sector and world looks with an integer state machine
 * in Update, which swaps among three planet materials and animates the cloud, ring and transition
 * fade values. Dispatcher events rebind textures and set a transition state. Each transition
 * method advances its values per frame and, at its end, moves to the matching detail state, which
 * then re-applies fixed materials and values every frame. Start picks high or low detail shaders
 * and textures from InitQualitySettings, and SetTextures binds the matching set, so both read the
 * same flag. The initial SET_TEXTURES state rebinds every frame until an event changes it, or
 * drops to SLEEP when no dispatcher exists.
 */
using UnityEngine;
using utils;

namespace metaMap
{
	public class PlanetBehaviour : MonoBehaviour 
	{
		/// <summary>
		/// State codes for m_currentState: transitions 0, 2, 4 and 6 end in detail states 1, 3, 5
		/// and 3, and SLEEP has no case in Update, so nothing runs in it.
		/// </summary>
		private const int TRANSITION_ZONE_TO_SECTOR = 0;
		private const int SECTOR_DETAIL = 1;
		private const int TRANSITION_SECTOR_TO_ZONE = 2;
		private const int ZONE_DETAIL = 3;
		private const int TRANSITION_ZONE_TO_WORLD = 4;
		private const int WORLD_DETAIL = 5;
		private const int TRANSITION_WORLD_TO_ZONE = 6;
		private const int SET_TEXTURES = 7;
		private const int SLEEP = 8;
		private const float TRANISITION_SPEED = 3;
		private const float CLOUD_MID_FADE = 0.0f;

		private GameObject m_planetObj;
		private GameObject m_environmentObj;
		private GameObject m_cloudObj;
		private GameObject m_ringObj;
		private GameObject m_atmosphereObj;
		private Material m_planetSectorMat;
		private Material m_planetTransitionMat;
		private Material m_planetMat;

		private Material m_cloudMat;
		private Material m_ringMat;

		private Texture m_gridTex;
		private Texture m_lutSectorTex;
		private Texture m_lutTerrainTex;
		private Texture m_terrainFractalTex;

		/// <summary>
		/// Transition runs from 0 (sector look) to 1 (zone look), the ring from 0 to 2, and the
		/// clouds from 0 to 1.
		/// </summary>
		private float m_currentTransitionValue;
		private float m_currentCloudValue;
		private float m_currentRingValue;
		private int m_currentState;

		private void Start()
		{
			m_planetObj = UnityUtils.getTransform(gameObject, "Terrain").gameObject;
			// Found by name across the whole scene, unlike the other objects, which are children
			// of this planet.
			m_environmentObj = GameObject.Find("Environment");

			m_cloudObj = UnityUtils.getTransform(gameObject, "Clouds").gameObject;
			m_cloudMat = m_cloudObj.renderer.material;
			m_ringObj = UnityUtils.getTransform(gameObject, "Rings").gameObject;
			m_ringMat = m_ringObj.renderer.material;
			m_atmosphereObj = UnityUtils.getTransform(gameObject, "PlanetAtmosphere").gameObject;

			// Textures are bound on the first Update, after the materials below have been created.
			m_currentState = SET_TEXTURES;

			if (MetaMapDispatcher.Instance != null)
			{
				MetaMapDispatcher.Instance.OnZoneToSector += OnZoneToSector;
				MetaMapDispatcher.Instance.OnSectorToZone += OnSectorToZone;
				MetaMapDispatcher.Instance.OnZoneToWorld += OnZoneToWorld;
				MetaMapDispatcher.Instance.OnWorldToZone += OnWorldToZone;
				MetaMapDispatcher.Instance.OnResetTextures += OnResetTextures;
			}

			m_gridTex = TextureCache.getTexture("Meta2/Textures/HexGrid");
			m_lutSectorTex = TextureCache.getTexture("Meta2/Textures/SectorLookupTable");

			// High detail loads the terrain lookup and tile textures and the full shaders; low
			// detail uses the LOW shader variants and leaves those two textures null.
			if(InitQualitySettings.UseOrbHighDetail){
				m_lutTerrainTex = TextureCache.getTexture("Meta2/Textures/TerrainLookupTable");
				m_terrainFractalTex = TextureCache.getTexture("Meta2/Textures/TerrainTile");
				m_planetMat = new Material(ResourceLoader.Load<Shader>("Shaders/Planet"));
				m_planetTransitionMat = new Material(ResourceLoader.Load<Shader>("Shaders/PlanetSectorTransition"));
				m_planetSectorMat = new Material(ResourceLoader.Load<Shader>("Shaders/PlanetSector"));
			} else {
				m_planetMat = new Material(ResourceLoader.Load<Shader>("Shaders/PlanetLOW"));
				m_planetTransitionMat = new Material(ResourceLoader.Load<Shader>("Shaders/PlanetSectorTransitionLOW"));
				m_planetSectorMat = new Material(ResourceLoader.Load<Shader>("Shaders/PlanetSectorLOW"));
			}
		}

		private void SetTextures()
		{
			// Each call re-reads MetaMapManager.PlanetTexture into the terrain slots, so calling
			// it again picks up a replaced planet texture, which is what OnResetTextures does.
			m_planetSectorMat.SetTexture("_BlurredTex", MetaMapManager.PlanetTexture);
			m_planetSectorMat.SetTexture("_TerrainTex", MetaMapManager.PlanetTexture);
			m_planetSectorMat.SetTexture("_GridTex", m_gridTex);
			m_planetSectorMat.SetTexture("_LutSectorTex", m_lutSectorTex);

			//planet zone transition
			m_planetTransitionMat.SetTexture("_TerrainFractalTex", MetaMapManager.PlanetTexture);
			m_planetTransitionMat.SetTexture("_GridTex", m_gridTex);
			m_planetTransitionMat.SetTexture("_LutSectorTex", m_lutSectorTex);

			if (InitQualitySettings.UseOrbHighDetail)
			{
				m_planetSectorMat.SetTexture("_TerrainFractalTileTex", m_terrainFractalTex);

				//planet zone
				m_planetMat.SetTexture("_TerrainFractalBase", MetaMapManager.PlanetTexture);
				m_planetMat.SetTexture("_TerrainFractalTileTex", m_terrainFractalTex);
				m_planetMat.SetTexture("_TerrainLookupTableTex", m_lutTerrainTex);

				//planet zone transition
				m_planetTransitionMat.SetTexture("_TerrainFractalTileTex", m_terrainFractalTex);
				m_planetTransitionMat.SetTexture("_TerrainLookupTableTex", m_lutTerrainTex);
			} else {
				// Low-detail shaders take the composite texture instead of the fractal tile and
				// lookup table.
				m_planetMat.SetTexture("_CompositeTex", MetaMapManager.PlanetTextureComposite);
				m_planetTransitionMat.SetTexture("_CompositeTex", MetaMapManager.PlanetTextureComposite);
			}
		}

		private void OnZoneToSector()
		{
			SetTextures();

			//start transition
			m_currentState = TRANSITION_ZONE_TO_SECTOR;
		}

		private void OnSectorToZone()
		{
			SetTextures();

			//start transition
			m_currentState = TRANSITION_SECTOR_TO_ZONE;
		}

		private void OnZoneToWorld()
		{
			SetTextures();

			//start transition
			m_currentState = TRANSITION_ZONE_TO_WORLD;
		}

		private void OnWorldToZone()
		{
			SetTextures();

			//start transition
			m_currentState = TRANSITION_WORLD_TO_ZONE;
		}

		private void Update()
		{
			// Detail states re-assign their material and fade values every frame; transition
			// states assign the material they fade through before stepping.
			switch (m_currentState)
			{
				case WORLD_DETAIL:
				{
					m_ringObj.SetActive(true);
					m_currentRingValue = 1;
				}
				break;
				case SECTOR_DETAIL:
				{
					m_cloudObj.SetActive(false);
					m_ringObj.SetActive(false);
					m_planetObj.renderer.material = m_planetSectorMat;
					m_currentTransitionValue = 0;
					m_currentCloudValue = 0;
				}
				break;
				case ZONE_DETAIL:
				{
					m_ringObj.SetActive(false);
					m_planetObj.renderer.material = m_planetMat;
					m_currentTransitionValue = 1;
					m_currentRingValue = 0;
					m_currentCloudValue = 0;
					m_cloudObj.SetActive(false);
				}
				break;
				case TRANSITION_SECTOR_TO_ZONE:
				{
					m_planetObj.renderer.material = m_planetTransitionMat;					
					TransitionSectorToZoneDetail();
				}
				break;
				case TRANSITION_ZONE_TO_SECTOR:
				{
					m_planetObj.renderer.material = m_planetTransitionMat;
					TransitionZoneToSectorDetail();
				}
				break;
				case TRANSITION_ZONE_TO_WORLD:
				{
					m_planetObj.renderer.material = m_planetMat;
					TransitionZoneToWorld();
				}
				break;
				case TRANSITION_WORLD_TO_ZONE:
				{
					m_planetObj.renderer.material = m_planetMat;
					TransitionWorldToZone();
				}
				break;
				case SET_TEXTURES:
				{
					m_planetObj.renderer.material = m_planetMat;
					SetTextures();

					// With a dispatcher present this state keeps rebinding each frame until an
					// event replaces it.
					if (MetaMapDispatcher.Instance == null)
					{
						m_currentState = SLEEP;
					}
				}
				break;
			}
		}

		private void TransitionZoneToWorld() 
		{
			m_ringObj.SetActive(true);
			m_cloudObj.SetActive(true);

			// Clouds rise at 3 per second and the ring at 6 toward 2. From zero the ring reaches 2
			// after about 0.33 s, when clouds are forced to 1 and the state becomes WORLD_DETAIL.
			m_currentCloudValue += Time.deltaTime * TRANISITION_SPEED;
			m_currentRingValue += Time.deltaTime * TRANISITION_SPEED * 2;

			if (m_currentRingValue >= 2)
			{
				m_currentRingValue = 2;
				m_currentCloudValue = 1;
				m_currentState = WORLD_DETAIL;
			}

			if (m_currentCloudValue >= 1)
			{
				m_currentCloudValue = 1;
			}

			m_cloudMat.SetFloat("_FadeValue", m_currentCloudValue);
			m_ringMat.SetFloat("_FadeValue", m_currentRingValue);
		}

		private void TransitionWorldToZone()
		{
			m_ringObj.SetActive(true);
			m_cloudObj.SetActive(true);

			// Both fall at 6 per second, so from a ring value of 2 this reaches ZONE_DETAIL after
			// about 0.33 s, and the clouds stop at 0 on their own.
			m_currentCloudValue -= Time.deltaTime * TRANISITION_SPEED * 2;
			m_currentRingValue -= Time.deltaTime * TRANISITION_SPEED * 2;

			if (m_currentRingValue <= 0)
			{
				m_currentRingValue = 0;
				m_currentState = ZONE_DETAIL;
			}

			if (m_currentCloudValue < 0)
			{
				m_currentCloudValue = 0;
			}

			m_cloudMat.SetFloat("_FadeValue", m_currentCloudValue);
			m_ringMat.SetFloat("_FadeValue", m_currentRingValue);
		}

	private void TransitionSectorToZoneDetail()
		{
			//fade in terrain
			m_currentTransitionValue += TRANISITION_SPEED * Time.deltaTime;
			// The transition value rises at 3 per second, so from 0 it reaches 1 and ZONE_DETAIL
			// after about 0.33 s.
			m_currentCloudValue += TRANISITION_SPEED * Time.deltaTime;

			m_environmentObj.SetActive(true);
			m_atmosphereObj.SetActive(true);
			m_cloudObj.SetActive(true);

			if (m_currentTransitionValue >= 1)
			{
				m_currentState = ZONE_DETAIL;
				m_currentTransitionValue = 1;
			}

			// Any non-negative cloud value is reset to 0, so this transition keeps the cloud fade
			// at 0.
			if (m_currentCloudValue >= 0)
			{
				m_currentCloudValue = 0;
			}

			m_planetTransitionMat.SetFloat("_FadeValue", m_currentTransitionValue);
			m_cloudMat.SetFloat("_FadeValue", m_currentCloudValue);
		}

		private void TransitionZoneToSectorDetail()
		{
			m_currentTransitionValue -= TRANISITION_SPEED * Time.deltaTime;
			m_currentCloudValue -= TRANISITION_SPEED * Time.deltaTime;

			// The value is not clamped here; SECTOR_DETAIL sets it to 0 on the next frame.
			if (m_currentTransitionValue <= 0)
			{
				m_environmentObj.SetActive(false);
				m_atmosphereObj.SetActive(false);
				m_currentState = SECTOR_DETAIL;
			}

			if (m_currentCloudValue <= 0)
			{
				m_cloudObj.SetActive(false);
			}

			//fade
			m_planetTransitionMat.SetFloat("_FadeValue", m_currentTransitionValue);
			m_cloudMat.SetFloat("_FadeValue", m_currentCloudValue);
		}

		private void OnResetTextures()
		{
			SetTextures();
		}

		private void OnDestroy()
		{
			// Handlers come off only if the dispatcher still exists, matching the conditional
			// subscription in Start.
			if(MetaMapDispatcher.Instance != null)
			{
				MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
				MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
				MetaMapDispatcher.Instance.OnZoneToWorld -= OnZoneToWorld;
				MetaMapDispatcher.Instance.OnWorldToZone -= OnWorldToZone;
				MetaMapDispatcher.Instance.OnResetTextures -= OnResetTextures;
			}
		}
	}
}
