/*
 * Tracks fade and selection levels for a 2D sector marker and switches its GameObject on or off
 * from the map camera's zoom and from dispatcher transitions. Transition handlers set the fade
 * target and reset selection. Touch handlers raise the selection target for the parent sector or
 * clear it. UpdateSelection and UpdateFade step each level toward its target at a fixed rate and
 * clamp it to 0–1.
 */
using UnityEngine;
using metaMap;

public class Sector2DBehaviour : MonoBehaviour
{
	private const float FADE_SPEED = 4;
	private const float SELECTION_ADDITIVE = 0.5f;

	private float m_fade;
	private float m_fadeTarget;
	private float m_selectionValue;
	private float m_selectionTarget;

	public void SetColor(Color fillColor)
	{

	}

	private void Start()
	{
	}

	private void SetCurrentState()
	{
		// Active only while zoom is above the sector threshold and at or below the zone threshold;
		// in both branches fade restarts from 0.
		if (MetaCamera.Instance.CurrentZoom > MetaCamera.SECTOR_DETAIL_THRESHOLD && MetaCamera.Instance.CurrentZoom <= MetaCamera.ZONE_DETAIL_THRESHOLD)
		{
			m_fade = 0;
			m_fadeTarget = 1;
			gameObject.SetActive(true);
		}
		else
		{
			m_fade = 0;
			m_fadeTarget = 0;
			gameObject.SetActive(false);
		}
	}

	private void OnSectorTouchDown(GameObject sector)
	{
		if (sector == transform.parent.gameObject)
		{
			m_selectionTarget = 1;
			// Starting at 0.9 means selection reaches 1 after 0.025 s at FADE_SPEED 4, instead of
			// ramping up from zero.
			m_selectionValue = 0.9f;
		}
	}

	private void OnSectorTouchUp(GameObject sector)
	{
		// Clears the selection target for any sector, not only this one's parent.
		m_selectionTarget = 0;
	}

	private void OnZoneToSector()
	{
		m_fadeTarget = 0;
		m_selectionValue = 0;
		UpdateSelection();
		UpdateColors();
	}

	private void OnSectorToZone()
	{
		m_fadeTarget = 1;
		gameObject.SetActive(true);
		m_selectionValue = 0;
		UpdateSelection();
		UpdateColors();
	}

	private void OnZoneToWorld()
	{
		m_fadeTarget = 0;
	}

	private void OnWorldToZone()
	{
		m_fadeTarget = 1;
		gameObject.SetActive(true);
	}

	private void Update()
	{
	}

	private void UpdateColors()
	{

    }

	private void UpdateSelection()
	{
		float delta = 0;
		if (m_selectionValue > m_selectionTarget)
		{
			delta = -FADE_SPEED;
		}
		else
		{
			delta = FADE_SPEED;
		}

		// At 4 units per second a full 0-to-1 change takes 0.25 s; at 60 fps each frame moves
		// about 0.067.
		m_selectionValue += Time.deltaTime * delta;

		if (m_selectionValue >= 1)
		{
			m_selectionValue = 1;
		}
		else if (m_selectionValue <= 0)
		{
			m_selectionValue = 0;
		}
	}

	private void UpdateFade()
	{
		float delta = 0;
		if (m_fade > m_fadeTarget)
		{
			delta = -FADE_SPEED;
		}
		else
		{
			delta = FADE_SPEED;
		}

		m_fade += Time.deltaTime * delta;

		if (m_fade >= 1)
		{
			m_fade = 1;
		}
		else if (m_fade <= 0)
		{
			m_fade = 0;
		}
	}

	private void OnDestroy()
	{
		if (MetaMapDispatcher.Instance != null)
		{
			MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
			MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
			MetaMapDispatcher.Instance.OnZoneToWorld -= OnZoneToWorld;
			MetaMapDispatcher.Instance.OnWorldToZone -= OnWorldToZone;
			MetaMapDispatcher.Instance.OnSectorTouchDown -= OnSectorTouchDown;
			MetaMapDispatcher.Instance.OnSectorTouchUp -= OnSectorTouchUp;
		}
	}
}
