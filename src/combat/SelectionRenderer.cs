using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tints an object's renderers towards a selection colour: FadeIn blends the tint in, FadeOut
/// blends it out again. With SinglePing the tint fades in once and straight back out, then the
/// component disables itself (a flash). Renderers tagged "fx" are left alone unless DoNotFilter
/// is set. Reset drops the renderers found so far, so a changed mesh is picked up at the next
/// fade.
/// </summary>
public class SelectionRenderer : MonoBehaviour
{
	public static Color VALID_COLOR = new Color(0.2f, 1.0f, 0.3f, 1.0f);
	public static Color VALID_COLOR_LOW_DETAIL = new Color(0.5f, 1.0f, 0.5f, 1.0f);
	public static Color INVALID_COLOR = new Color(1.0f, 0.25f, 0.2f, 1.0f);
	public static Color INVALID_COLOR_LOW_DETAIL = new Color(1.0f, 0.5f, 0.5f, 1.0f);

	/// <summary>
	/// Fade units per second: a full fade takes 0.25 s.
	/// </summary>
	private const float FADE_SPEED = 4.0f;

	public bool SinglePing = false;
	public bool DoNotFilter = false;

	private List<Renderer> m_renderers;
	private List<Color> m_originalColors;
	private Color m_color = VALID_COLOR;
	private float m_fade;
	private float m_targetFade;
	private bool m_pinged;

	public void FadeIn()
	{
		enabled = true;
		collectRenderers();
		m_targetFade = 1.0f;
		m_pinged = false;
	}

	public void FadeOut()
	{
		m_targetFade = 0.0f;
	}

	public void SetColor(Color color)
	{
		m_color = color;
		apply();
	}

	/// <summary>
	/// Puts the original colours back and forgets the renderers, so the next fade starts again
	/// from the object's current renderers.
	/// </summary>
	public void Reset()
	{
		restore();
		m_renderers = null;
		m_originalColors = null;
		m_fade = 0.0f;
		m_targetFade = 0.0f;
		m_pinged = false;
	}

	/// <summary>
	/// Removes the tint at once and stops updating until the next FadeIn.
	/// </summary>
	public void Disable()
	{
		restore();
		m_fade = 0.0f;
		m_targetFade = 0.0f;
		enabled = false;
	}

	void Update()
	{
		if (m_renderers == null)
		{
			return;
		}
		if (m_fade != m_targetFade)
		{
			m_fade = Mathf.MoveTowards(m_fade, m_targetFade, FADE_SPEED * Time.deltaTime);
			apply();
		}
		if (SinglePing)
		{
			// Once fully in, the ping turns round; once back out, it is over.
			if (!m_pinged && m_fade >= 1.0f)
			{
				m_pinged = true;
				m_targetFade = 0.0f;
			}
			else if (m_pinged && m_fade <= 0.0f)
			{
				Disable();
			}
		}
	}

	void OnDestroy()
	{
		restore();
	}

	private void collectRenderers()
	{
		if (m_renderers != null)
		{
			return;
		}
		m_renderers = new List<Renderer>();
		m_originalColors = new List<Color>();
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
		{
			if (DoNotFilter || r.gameObject.tag != "fx")
			{
				m_renderers.Add(r);
				m_originalColors.Add(r.material.color);
			}
		}
	}

	private void apply()
	{
		if (m_renderers == null)
		{
			return;
		}
		for (int i = 0; i < m_renderers.Count; ++i)
		{
			if (m_renderers[i] != null)
			{
				m_renderers[i].material.color = Color.Lerp(m_originalColors[i], m_color, m_fade);
			}
		}
	}

	private void restore()
	{
		if (m_renderers == null)
		{
			return;
		}
		for (int i = 0; i < m_renderers.Count; ++i)
		{
			if (m_renderers[i] != null)
			{
				m_renderers[i].material.color = m_originalColors[i];
			}
		}
	}
}
