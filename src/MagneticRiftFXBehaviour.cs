/*
 * Runs a rift effect built from the object's Vortex child and its Waves and Center particle
 * systems. Initialize finds these parts and sizes them from the weapon radius. After a half-second
 * deploy delay, Update requests one shake at the object's ground position and fades the vortex
 * from black toward white over FADE_TIME. After OnKilled, it stops emission, schedules destruction
 * and fades the vortex from white back toward black.
 */
using System;
using UnityEngine;

public class MagneticRiftFXBehaviour: MonoBehaviour
{
	private const float FADE_TIME = 1.0f;
	
	private GameObject		m_vortex = null;
	private ParticleSystem	m_waves = null;
	private ParticleSystem	m_center = null;
	private float			m_deployTime = 0;
	private float			m_timer = 0;
	private float			m_destructionDelay = 0;
	private bool			m_killed = false;
	private bool			m_justKilled = false;
	private bool			m_justImpacted = false;
	
	private void Start()
	{
		m_timer = FADE_TIME;
	}

	public void Initialize( float weaponRadius )
	{
		m_vortex = utils.UnityUtils.getTransform( base.gameObject, "Vortex" ).gameObject;
		GameObject wavesGO = utils.UnityUtils.getTransform( base.gameObject, "Waves" ).gameObject;
		m_waves = wavesGO.GetComponent< ParticleSystem>();
		
		GameObject centerGO = utils.UnityUtils.getTransform( base.gameObject, "Center" ).gameObject;
		m_center = centerGO.GetComponent< ParticleSystem>();
		
		// With radius 2, the vortex scale is 2.8 on each axis and wave particles start at size
		// 5.8.
		m_vortex.transform.localScale = Vector3.one * weaponRadius * 1.4f;
		m_waves.startSize = weaponRadius * 2.9f;
		
		m_vortex.renderer.material.color = Color.black;
		m_killed = false;
		m_justKilled = true;
		m_justImpacted = true;
		m_deployTime = 0.5f;
		
		// The delay is the longest of FADE_TIME and both particle lifetimes, so destruction waits
		// until already emitted particles can finish.
		m_destructionDelay = FADE_TIME;
		m_destructionDelay = Math.Max( m_destructionDelay, m_waves.GetComponent< ParticleSystem>().startLifetime );
		m_destructionDelay = Math.Max( m_destructionDelay, m_center.GetComponent< ParticleSystem>().startLifetime );
	}
	
	public void OnKilled()
	{
		m_killed = true;
		m_timer = FADE_TIME;
	}
	
	private void Update()
	{
		// Nothing happens until Initialize has found the vortex.
		if( m_vortex == null )
		{
			return;
		}
		
		m_deployTime -= Time.deltaTime;
		if( m_deployTime <= 0.0f )
		{
			if( m_justImpacted )
			{
				m_justImpacted = false;
				
				combat.Shake.addShake( new Vector2( base.transform.position.x, base.transform.position.z ), .15f, 0.125f );
			}
		
			// The timer counts only after deployment. Once it passes zero, the colour stays at its
			// last lerped value.
			m_timer -= Time.deltaTime;
			
			if( !m_killed )
			{
				if( m_timer > 0.0f )
				{
					m_vortex.renderer.material.color = Color.Lerp( Color.white, Color.black, m_timer / FADE_TIME );
				}
			}
			else
			{
				// Kill handling also waits for the deploy delay. On the first frame it runs,
				// emission stops and Destroy is scheduled only once.
				if( m_justKilled )
				{
					m_justKilled = false;
					
					m_waves.enableEmission = false;
					m_center.enableEmission = false;
					UnityEngine.Object.Destroy( base.gameObject, m_destructionDelay );
				}
				
				if( m_timer > 0.0f )
				{
					m_vortex.renderer.material.color = Color.Lerp( Color.black, Color.white, m_timer / FADE_TIME );
				}
			}
		}
	}
}
