/*
 * Drives the metamap navigation overlay. It reparents the navigation root under the UI overlay,
 * then rotates a planet model and rewrites the coordinate and altitude labels whenever the map
 * camera pans or zooms. Start gathers references and subscribes to the HUD events. Update keeps
 * polling until MetaMapDispatcher exists, then subscribes the pan, zoom and sector/zone handlers
 * exactly once. Pan and zoom both end in UpdateZoomLabel, which reads the offset the pan handler
 * stores. Sector-to-zone and zone-to-sector events fade the overlay out and in, while SetActive
 * snaps it straight to fully shown or hidden.
 */
using UnityEngine;
using utils;
using metaMap;
using UI;

public class MetamapNavigationBehaviour : MonoBehaviour 
{
	/// <summary>
	/// Size range of the navigation screen sprite, mapped from the camera's normalized zoom in
	/// OnCameraZoom.
	/// </summary>
	private const float MIN_SCREEN_SCALE = 15;
	private const float MAX_SCREEN_SCALE = 275;

	/// <summary>
	/// Altitude range in kilometres for the zoom label, also mapped from normalized zoom.
	/// </summary>
	private const float MIN_ZOOM_ALTITUDE = 100;
	private const float MAX_ZOOM_ALTITUDE = 10000;

	private const float KM_TO_MILE = 0.621371f;

	private GameObject m_planet;
	private GameObject m_uiOverlay;
	private UISprite m_uiScreen;
	private UILabel m_labelCoord;
	private UILabel m_labelZoom;

	private TweenAlpha m_alphaTween;

	/// <summary>
	/// Set in OnCameraPan to 0.25 × (sin θ + cos φ), so it stays within −0.5 to 0.5 and nudges the
	/// displayed altitude with position.
	/// </summary>
	private float m_altitudeRandomOffset;
	private bool m_isInitialized;

	private FadeBehaviour[] m_fadeBehaviours;

	private void Start()
	{
		//get local references
		m_planet = UnityUtils.getTransform(gameObject, 	"NavigationPlanet").gameObject;

		GameObject uiRoot = GameObject.Find("UI Root");
		m_uiOverlay = UnityUtils.getTransform(uiRoot, "NavigationOverlay").gameObject;
		m_uiScreen = UnityUtils.getTransform(uiRoot, "NavigationScreen").GetComponent<UISprite>();
		m_labelCoord = UnityUtils.getTransform(m_uiOverlay.gameObject, "LabelCoordinate").GetComponent<UILabel>();
		m_labelZoom = UnityUtils.getTransform(m_uiOverlay.gameObject, "LabelZoom").GetComponent<UILabel>();

		//set the parent
		GameObject navigationRoot = GameObject.Find("NavigationRoot");
		Transform parent = UnityUtils.getTransform(m_uiOverlay, "Widget");
		navigationRoot.transform.parent = parent;
		navigationRoot.transform.localPosition = Vector3.zero;

		//update the renderers
		Renderer[] renderers = navigationRoot.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers)
		{
			// Every renderer gets the planet centre. Every shader other than the planet's own
			// moves to queue 1990, below Unity's geometry queue of 2000, so those renderers draw
			// ahead of opaque geometry.
			r.material.SetVector("_Center", m_planet.transform.position);

			if (r.material.shader.name != "Custom/NavigationPlanet")
			{
				r.material.renderQueue = 1990;
			}
		}

		m_alphaTween = m_uiOverlay.GetComponent<TweenAlpha>();
		m_fadeBehaviours = navigationRoot.GetComponentsInChildren<FadeBehaviour>();

		UIDispatcher.Instance.OnHideHud += onHideHud;
		UIDispatcher.Instance.OnShowHud += onShowHud;
	}

	/// <summary>
	/// Relies on Start having set m_planet; calling it earlier dereferences a null field.
	/// </summary>
	public void Init()
	{
		m_planet.renderer.material.SetTexture("_MainTex", MetaMapManager.PlanetTexture);
	}

	public void Update()
	{
		// Subscribes once the dispatcher exists, and the flag stops repeat subscriptions on later
		// frames.
		if (!m_isInitialized)
		{
			if (MetaMapDispatcher.Instance != null)
			{
				MetaMapDispatcher.Instance.OnPan += OnCameraPan;
				MetaMapDispatcher.Instance.OnZoom += OnCameraZoom;
				MetaMapDispatcher.Instance.OnSectorToZone += OnSectorToZone;
				MetaMapDispatcher.Instance.OnZoneToSector += OnZoneToSector;

				m_isInitialized = true;
			}
		}
	}

	private void OnCameraPan()
	{
		// Quaternion products apply right to left, so the fixed 90° turn about X is applied to the
		// model first, then theta about the downward axis, then phi about X.
		m_planet.transform.rotation = 	Quaternion.AngleAxis(MetaCamera.Instance.CurrentPhiAngle, Vector3.right) * 
										Quaternion.AngleAxis(MetaCamera.Instance.CurrentThetaAngle, Vector3.down) *
										Quaternion.AngleAxis(90, Vector3.right);

		m_labelCoord.text = NGUIUtils.FormatPlanetCoord(180-MetaCamera.Instance.CurrentThetaAngle, true);
		m_labelCoord.text += "\n";
		m_labelCoord.text += NGUIUtils.FormatPlanetCoord(-MetaCamera.Instance.CurrentPhiAngle, false);

		m_altitudeRandomOffset = Mathf.Sin(MetaCamera.Instance.CurrentThetaAngle);
		m_altitudeRandomOffset += Mathf.Cos(MetaCamera.Instance.CurrentPhiAngle);
		m_altitudeRandomOffset *= 0.25f;

		UpdateZoomLabel();
	}

	private void OnCameraZoom()
	{
		// Example: normalized zoom 0.5 gives a scale of 145, so the height is 145 and, at aspect
		// 1.777, the width is 257 after truncation.
		float scale = Mathf.Lerp(MIN_SCREEN_SCALE, MAX_SCREEN_SCALE, MetaCamera.Instance.CurrentNormalizedZoom);
		m_uiScreen.height = (int)scale;
		m_uiScreen.width = (int)(scale*Camera.main.aspect);

		UpdateZoomLabel();
	}

	private void UpdateZoomLabel()
	{
		// Example: zoom 0.5 with offset 0 gives 5050 km. Multiplying by 10, rounding and scaling
		// by 0.1 keeps one decimal, so the miles figure is 3137.9.
		float value = Mathf.Lerp(MIN_ZOOM_ALTITUDE, MAX_ZOOM_ALTITUDE, MetaCamera.Instance.CurrentNormalizedZoom);
		value += m_altitudeRandomOffset;

		float valueKM = Mathf.Round(value * 10) * 0.1f;
		float valueM = Mathf.Round((value * KM_TO_MILE * 10)) * 0.1f;

		m_labelZoom.text = valueKM+" "+Localizer.lookup("meta", "navigation_kilometers")+" ("+valueM+" "+Localizer.lookup("meta", "navigation_miles")+")\n";
		m_labelZoom.text += Localizer.lookup("meta", "navigation_Distance");
	}

	private void OnSectorToZone()
	{
		foreach (FadeBehaviour fb in m_fadeBehaviours)
		{
			fb.FadeOut();
		}

		m_alphaTween.PlayReverse();
	}

	private void OnZoneToSector()
	{
		foreach (FadeBehaviour fb in m_fadeBehaviours)
		{
			fb.FadeIn();
		}

		m_alphaTween.PlayForward();
	}

	public void SetActive(bool enabled)
	{
		foreach(FadeBehaviour fb in m_fadeBehaviours)
		{
			fb.SetValue(enabled? 1 : 0);
		}

		// The tween is switched off first so it cannot overwrite the panel alpha set here on a
		// later frame.
		m_alphaTween.enabled = false;
		m_alphaTween.GetComponent<UIPanel>().alpha = enabled? 1 : 0;
	}

	private void onHideHud()
	{
		m_uiOverlay.gameObject.SetActive(false);
	}

	private void onShowHud()
	{
		m_uiOverlay.gameObject.SetActive(true);
	}

	private void OnDestroy()
	{
		// Dispatcher handlers are removed only if the dispatcher still exists; the HUD handlers
		// are removed unconditionally.
		if (MetaMapDispatcher.Instance != null)
		{
			MetaMapDispatcher.Instance.OnPan -= OnCameraPan;
			MetaMapDispatcher.Instance.OnZoom -= OnCameraZoom;
			MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
			MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
		}

		UIDispatcher.Instance.OnHideHud -= onHideHud;
		UIDispatcher.Instance.OnShowHud -= onShowHud;
	}
}
