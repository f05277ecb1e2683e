/*
 * Writes a running total of unscaled time into the Time float of the texture's dynamic material.
 * The total grows only while a draw call exists.
 */
using UnityEngine;

public class UITextureAnimator : MonoBehaviour
{
    private UITexture m_texture;
    float m_time;

    public UITextureAnimator()
    {
    }

	void Start ()
    {
        m_time = 0;
        m_texture = GetComponent<UITexture>();
	}
	
	void Update ()
    {
        if (m_texture != null && m_texture.drawCall != null)
        {
            m_texture.drawCall.dynamicMaterial.SetFloat("Time", m_time += Time.unscaledDeltaTime);
        }	
	}
}
