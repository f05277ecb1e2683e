using UI;
using UnityEngine;
using utils;

/// <summary>
/// The tips line of the HUD ("Label Tips"). It shows the text raised with UIDispatcher.tip: a
/// "table:key" text is looked up unless it comes localised; a null or empty text hides the line.
/// </summary>
public class Tip
{
	private GameObject m_label;

	public Tip(GameObject label)
	{
		m_label = label;
		show(null);
		UIDispatcher.Instance.OnTip += onTip;
	}

	public void dispose()
	{
		if (UIDispatcher.Instance != null)
		{
			UIDispatcher.Instance.OnTip -= onTip;
		}
		m_label = null;
	}

	private void onTip(string str, bool localised)
	{
		if (!string.IsNullOrEmpty(str) && !localised)
		{
			str = Localizer.lookup(str, null);
		}
		show(str);
	}

	private void show(string text)
	{
		if (m_label == null)
		{
			return;
		}
		bool active = !string.IsNullOrEmpty(text);
		m_label.SetActive(active);
		if (active)
		{
			UILabel label = m_label.GetComponent<UILabel>();
			if (label != null)
			{
				label.text = text;
			}
		}
	}
}
