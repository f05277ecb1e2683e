/*
 * Copies the public FadeValue and Center into the "_Fade" and "_Center" material values of the
 * renderers collected in Start. Each value is written only when it differs from the last value
 * sent, so with the default field values both are written on the first Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialBlinkAbility : MonoBehaviour {
	private float m_previousFade = 0.0f;
	public float FadeValue = 1.0f;

	public Vector3 Center = new Vector3(0.0f, 0.0f, 0.0f);

	private Vector3 m_previousCenter = new Vector3(1.0f, 1.0f, 1.0f);

	private List< Renderer > m_renderers;

	// Use this for initialization
	void Start () 
	{
		m_renderers = new List< Renderer >();
	    utils.UnityUtils.getRenderers(gameObject, ref m_renderers, new List< string >(), new string[] {"fx", "lut"});
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (FadeValue != m_previousFade)
		{
			foreach (Renderer r in m_renderers)
			{
				r.material.SetFloat("_Fade", FadeValue);
			}
			m_previousFade = FadeValue;
		}

		if (m_previousCenter != Center)
		{
			foreach (Renderer r in m_renderers)
			{
				r.material.SetVector("_Center", Center);
			}
			m_previousCenter = Center;
		}		
	}
}
