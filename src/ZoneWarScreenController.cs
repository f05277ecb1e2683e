using UnityEngine;
using UI;
using utils;
using world;
using zonewar;

/// <summary>
/// The zone war screen, opened on the home base when a zone war battle has ended: it shows the
/// player's defense score in the war. Closing it goes on with the home base's starting layers.
/// </summary>
public class ZoneWarScreenController : MonoBehaviour
{
	private GameObject m_blurredBackground;
	private bool m_closed = false;

	public static void Create()
	{
		GameObject obj = NGUIUtils.Create("UI/Game/ZoneWar", NGUIUtils.ANCHOR_WINDOWS);
		obj.AddComponent<ZoneWarScreenController>();
		NGUIUtils.setTarget(obj, obj);
	}

	private void Start()
	{
		m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main, NGUIUtils.UiCam);
		BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
		blur.ExcludeFromBlur(gameObject);
		blur.Parent = transform;
		blur.Depth = 0;

		NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "zonewar_title"));
		NGUIUtils.setLabel(gameObject, "Label Score", Localizer.formatNumber(ZoneWarManager.LocalPlayerDefenseScore));
		NGUIUtils.setClick(gameObject, "Button Close", onClose);
	}

	private void onClose()
	{
		if (m_closed)
		{
			return;
		}
		m_closed = true;
		BlurredBackBufferDeferred.Dispose(m_blurredBackground);
		m_blurredBackground = null;
		Destroy(gameObject);
		WorldDispatcher.setStartingLayer();
	}
}
