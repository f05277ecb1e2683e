using UnityEngine;
using utils;

/// <summary>
/// A badge on a HUD button: its "Label" shows a count or a short text, and its sprite takes the
/// given sprite name. The badge is hidden while the count is zero or the text empty.
/// </summary>
public class Notif
{
	private GameObject m_badge;
	private UILabel m_label;

	public Notif(GameObject badge, int value, string spriteName)
	{
		m_badge = badge;
		Transform label = UnityUtils.getTransform(m_badge, "Label");
		if (label != null)
		{
			m_label = label.GetComponent<UILabel>();
		}
		UISprite sprite = m_badge.GetComponent<UISprite>();
		if (sprite != null && spriteName != null)
		{
			sprite.spriteName = spriteName;
		}
		setValue(value);
	}

	public void setValue(int value)
	{
		setValue(NGUIUtils.getBadgeText(value));
	}

	public void setValue(string text)
	{
		if (m_badge == null)
		{
			return;
		}
		bool show = !string.IsNullOrEmpty(text);
		m_badge.SetActive(show);
		if (show && m_label != null)
		{
			m_label.text = text;
		}
	}

	public void dispose()
	{
		m_badge = null;
		m_label = null;
	}
}
