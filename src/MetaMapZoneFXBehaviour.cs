/*
 * Animates one shader float, _DispRadius, on a mesh's material toward a target at SPEED per
 * second, hiding the mesh when the value drops below 0 and showing it again when a positive target
 * is set. The owner calls Update each frame and SetValue to change the target.
 */
using UnityEngine;

public class MetaMapZoneFXBehaviour
{
	private const float SPEED					= .75f;
	
	private Material m_material;
	private MeshFilter m_meshFilter;
	
	private float m_currentValue;
	private float m_targetValue;
	
	public MetaMapZoneFXBehaviour( MeshFilter meshFilter )
	{
		m_meshFilter							= meshFilter;
		
		m_material 				                = m_meshFilter.gameObject.renderer.material;
		
		m_currentValue 							= 0.0f;
		m_targetValue							= 1.0f;
	}
	
	public void Update()
	{ 
		if ( m_currentValue != m_targetValue )
		{
			float speed 						= m_currentValue < m_targetValue ? SPEED : -SPEED;
				
			m_currentValue						+= speed * Time.deltaTime;
			
			// Only targets strictly between 0 and 1 are snapped to here; targets of 0 or 1 are
			// settled by the clamps below.
			if ( m_targetValue > 0.0f && m_targetValue < 1.0f && ( speed > 0.0f ? m_currentValue > m_targetValue : m_currentValue < m_targetValue ) )
			{
				m_currentValue					= m_targetValue;
			}
			
			if ( m_currentValue < 0.0f )
			{
				m_currentValue					= 0.0f;
				m_meshFilter.gameObject.SetActive(false);
			}
			else if ( m_currentValue > 1.0f )
			{
				m_currentValue					= 1.0f;
			}
			
			m_material.SetFloat( "_DispRadius", m_currentValue );
		}
	}
	
	public void SetValue( float value, bool isInstant )
	{
		if ( value > 0.0f )
		{
			m_meshFilter.gameObject.SetActive( true );
		}
		
		m_targetValue							= value;
		
		if ( isInstant )
		{ 
			m_currentValue 						= value;
			m_material.SetFloat( "_DispRadius", value );
		}
	}
}
