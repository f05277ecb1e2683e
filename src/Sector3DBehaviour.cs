/*
 * Fades a 3D sector model in and out with the map's zone/sector transitions. It drives a _Fade
 * float on per-renderer material instances, toggles effect renderers, and pauses and resumes
 * animations. Start collects the effect renderers under Base/FX, then UpdateMaterialReferences
 * gathers the Model materials and fade components and applies the current zoom state at once. Each
 * Update steps m_fade toward m_fadeTarget, deactivates the model when fade reaches 0 and
 * reactivates it while the target is high. Playing animation names are recorded when the sector
 * hides and replayed 0.1 s after it shows again.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;

using Engine;

public class Sector3DBehaviour : MonoBehaviour 
{
	private const float TRANSITION_SPEED = 1.5f;

	private float m_fade;
	private float m_fadeTarget;
	private Material[] m_materials;
	private Renderer[] m_fxRenderers;
	private FadeBehaviour[] m_fadeBehaviours;
	private List<string> m_animationsPlaying;
	private GameObject m_modelObject;

	private void Start() 
	{
		//find the fx
		Transform fxTransform = UnityUtils.getTransform(gameObject, "Base");
		if (fxTransform != null)
		{
			Transform modelTransform = UnityUtils.getTransform(fxTransform.gameObject, "FX");
			if(modelTransform != null)
			{
				m_fxRenderers = modelTransform.GetComponentsInChildren<Renderer>();
			}
		}
		
		UpdateMaterialReferences();

		metaMap.MetaMapDispatcher.Instance.OnZoneToSector += OnZoneToSector;
		metaMap.MetaMapDispatcher.Instance.OnSectorToZone += OnSectorToZone;
	}

	public void UpdateMaterialReferences()
	{
		Transform modelTransform = UnityUtils.getTransform(gameObject, "Model");
		if (modelTransform != null)
		{
			m_modelObject = modelTransform.gameObject;
			//update the materials for both transition and main
			Renderer[] tempRenderers = m_modelObject.GetComponentsInChildren<Renderer>();

			// Calling this again rebuilds the arrays from the current model children and re-runs
			// the zoom check.
			m_materials = new Material[tempRenderers.Length];

			for (int i = 0; i < tempRenderers.Length; i++)
			{
				m_materials[i] = tempRenderers[i].material;
			}

			m_fadeBehaviours = m_modelObject.GetComponentsInChildren<FadeBehaviour>();
		}

		SetCurrentState();
		// Calling Update directly applies the first fade step and the effect visibility without
		// waiting a frame.
		Update();
	}

	private void SetCurrentState()
	{
		// At or below the sector threshold the sector shows and fades from 0 toward 1. Otherwise
		// the playing animation names are saved before deactivation so RestoreAnimations can
		// resume them.
		if (metaMap.MetaCamera.Instance.CurrentZoom <= metaMap.MetaCamera.SECTOR_DETAIL_THRESHOLD)
		{
			m_fade = 0;
			m_fadeTarget = 1;
			UpdateFade();
			gameObject.SetActive(true);
			RestartAnimations();
		}
		else
		{
			m_fade = 0;
			m_fadeTarget = 0;
			m_animationsPlaying = UnityUtils.getCurrentPlayingAnimations(m_modelObject);
			gameObject.SetActive(false);
		}
	}

	private void RestartAnimations()
	{
		if (m_animationsPlaying != null)
		{
			// Restoration runs after 0.1 s through ProcessManager rather than immediately, and
			// only if names were saved.
			ProcessManager.instance.addCallback(0.1f, RestoreAnimations, null);
		}
	}

	private void RestoreAnimations(object data)
	{
		if (m_modelObject != null && m_animationsPlaying != null)
		{
			foreach (string s in m_animationsPlaying)
			{
				UnityUtils.playAnimation(m_modelObject, s, false);
			}
		}

		// Cleared in every case so a later restart does not replay the same names.
		m_animationsPlaying = null;
	}

	private void OnZoneToSector()
	{
		m_fadeTarget = 1;
		gameObject.SetActive(true);
		RestartAnimations();

		EnableFX(true);

		foreach (FadeBehaviour fb in m_fadeBehaviours)
		{
			fb.FadeIn();
		}
	}

	private void OnSectorToZone()
	{
		m_fadeTarget = 0;
		// Names are captured before the fade so they survive the model being deactivated at fade
		// 0.
		m_animationsPlaying = UnityUtils.getCurrentPlayingAnimations(m_modelObject);

		foreach (FadeBehaviour fb in m_fadeBehaviours)
		{
			fb.FadeOut();
		}
	}

	private void OnFadeOut()
	{
		m_fadeTarget = 0;
	}

	private void Update() 
	{
		if (m_fade != m_fadeTarget)
		{
			UpdateFade();
		}

		// Targets are only ever set to 0 or 1, so 0.1 separates hidden from shown.
		if (m_fadeTarget <= 0.1f)
		{
			EnableFX(false);
		}
		else
		{
			EnableFX(true);

			if (m_modelObject != null)
			{
				m_modelObject.SetActive(true);
			}
		}
	}

	private void EnableFX(bool enabled)
	{
		if (m_fxRenderers != null)
		{
			foreach (Renderer fxR in m_fxRenderers)
			{
				fxR.gameObject.SetActive(enabled);
			}
		}
	}

	private void UpdateFade()
	{
		// At 1.5 per second a full fade takes about 0.67 s, and Clamp01 keeps the shader value
		// within 0–1.
		float delta = m_fade > m_fadeTarget ? -TRANSITION_SPEED : TRANSITION_SPEED;
		m_fade += Time.deltaTime * delta;
		m_fade = Mathf.Clamp01(m_fade);

		if (m_materials != null)
		{
			for (int i = 0; i < m_materials.Length; i++)
			{
				m_materials[i].SetFloat("_Fade", m_fade);
			}
		}

		// Reaching exactly 0 hides the model; Update turns it back on once the target rises above
		// 0.1.
		if (m_fade == 0 && m_modelObject != null)
		{
			m_modelObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		if (metaMap.MetaMapDispatcher.Instance != null)
		{
			metaMap.MetaMapDispatcher.Instance.OnZoneToSector -= OnZoneToSector;
			metaMap.MetaMapDispatcher.Instance.OnSectorToZone -= OnSectorToZone;
		}
	}
}
