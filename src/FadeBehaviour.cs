using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades the renderers under its object in (value 1) and out (value 0) at Speed per second.
/// Fade fades through the materials' "_Fade" value and hides the renderers when fully out;
/// Alpha fades the materials' colour alpha; Color darkens the colour towards black.
/// </summary>
public class FadeBehaviour : MonoBehaviour
{
	public enum FadeType
	{
		Fade,
		Alpha,
		Color
	}

	public FadeType Type = FadeType.Fade;
	public float Speed = 1f;

	private List<Material> m_materials;
	private List<Color> m_colors;
	private List<Renderer> m_renderers;
	private float m_value = 1f;
	private float m_target = 1f;

	/// <summary>
	/// Takes the renderers under the object and their colours as they are now; they are what
	/// the fade scales.
	/// </summary>
	public void Init()
	{
		m_materials = new List<Material>();
		m_colors = new List<Color>();
		m_renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
		foreach (Renderer renderer in m_renderers)
		{
			Material material = renderer.material;
			if (material != null)
			{
				m_materials.Add(material);
				m_colors.Add(material.color);
			}
		}
	}

	public void FadeIn()
	{
		m_target = 1f;
		enabled = true;
	}

	public void FadeOut()
	{
		m_target = 0f;
		enabled = true;
	}

	/// <summary>
	/// Sets the value at once, with no fade.
	/// </summary>
	public void SetValue(float value)
	{
		m_value = Mathf.Clamp01(value);
		m_target = m_value;
		apply();
	}

	public float Value
	{
		get { return m_value; }
	}

	void Update()
	{
		if (m_value == m_target)
		{
			return;
		}
		m_value = Mathf.MoveTowards(m_value, m_target, Speed * Time.deltaTime);
		apply();
	}

	private void apply()
	{
		if (m_materials == null)
		{
			Init();
		}
		for (int i = 0; i < m_materials.Count; ++i)
		{
			Material material = m_materials[i];
			Color color = m_colors[i];
			switch (Type)
			{
				case FadeType.Alpha:
					material.color = new Color(color.r, color.g, color.b, color.a * m_value);
					break;
				case FadeType.Color:
					material.color = new Color(color.r * m_value, color.g * m_value, color.b * m_value, color.a);
					break;
				default:
					material.SetFloat("_Fade", m_value);
					break;
			}
		}
		if (Type == FadeType.Fade)
		{
			foreach (Renderer renderer in m_renderers)
			{
				renderer.enabled = m_value > 0f;
			}
		}
	}
}
