using UnityEngine;
using utils;

/// <summary>
/// The frame counter of the home base's HUD: the "Label FPS" of the HUD shows utils.FPS.Frames,
/// refreshed each frame, in development builds; in release builds the label is hidden.
/// </summary>
public class FPSUI
{
	public FPSUI()
	{
		if (NGUIUtils.HUD == null)
		{
			return;
		}
		Transform label = UnityUtils.getTransform(NGUIUtils.HUD, "Label FPS");
		if (label == null)
		{
			return;
		}
		label.gameObject.SetActive(Debug.isDebugBuild);
		if (Debug.isDebugBuild && label.GetComponent<FPSLabel>() == null)
		{
			label.gameObject.AddComponent<FPSLabel>();
		}
	}

	private class FPSLabel : MonoBehaviour
	{
		private UILabel m_label;
		private int m_shown = -1;

		private void Start()
		{
			m_label = GetComponent<UILabel>();
		}

		private void Update()
		{
			if (m_label != null && FPS.Frames != m_shown)
			{
				m_shown = FPS.Frames;
				m_label.text = m_shown.ToString();
			}
		}
	}
}
