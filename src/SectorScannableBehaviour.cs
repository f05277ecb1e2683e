/*
 * Loops a 6-second scan pulse whose shader intensity falls linearly from Intensity to 0. Each
 * instance starts at a random point in the cycle, and the clip's speed is zeroed so its time is
 * set by hand each frame.
 */
using UnityEngine;
using utils;

public class SectorScannableBehaviour : MonoBehaviour 
{
	private const string CLIP = "Take 001";
	private const float ANIM_TIME = 6;

	private Renderer[] m_renderers;
	private float m_time;

	public float Intensity = 1;

	private void Start()
	{
		m_renderers = GetComponentsInChildren<Renderer>();

		if (animation)
		{
			animation[CLIP].speed = 0;
		}


		foreach (Renderer r in m_renderers)
		{
			r.material.SetMatrix("_UVMatrix", transform.worldToLocalMatrix);
		}

		m_time = UnityUtils.GetRandomRange(0, ANIM_TIME);
	}

	private void Update()
	{
		m_time += Time.deltaTime;

		if (m_time >= ANIM_TIME)
		{
			m_time = 0;
		}

		// Example: m_time 3 gives 0.5, so the intensity is half of Intensity.
		float normalizedTime = m_time / ANIM_TIME;

		foreach (Renderer r in m_renderers)
		{
			r.material.SetFloat("_Intensity", (1-normalizedTime)*Intensity);
		}

		if (animation)
		{
			animation[CLIP].time = normalizedTime;
		}
	}
}
