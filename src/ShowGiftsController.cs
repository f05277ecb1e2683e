using System.Collections.Generic;
using UnityEngine;
using settings;
using UI;
using utils;
using world;

/// <summary>
/// The screen that shows the gifts waiting for the player in the store: one row for each item
/// with its name and count. The gifts are claimed by placing them, so the screen's button (and
/// its close button) shows the HUD again and opens the build menu on the first gift.
/// </summary>
public class ShowGiftsController : MonoBehaviour
{
	private List<ObjectTemplate> m_gifts = new List<ObjectTemplate>();
	private GameObject m_blurredBackground;
	private bool m_closed = false;

	public static void Create()
	{
		GameObject obj = NGUIUtils.Create("UI/Game/Gifts", NGUIUtils.ANCHOR_WINDOWS);
		obj.AddComponent<ShowGiftsController>();
		NGUIUtils.setTarget(obj, obj);
	}

	private void Start()
	{
		m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main);
		BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
		blur.ExcludeFromBlur(gameObject);
		blur.Parent = transform;
		blur.Depth = 0;

		NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "gifts_header"));
		NGUIUtils.setClick(gameObject, "Button Close", claim);
		NGUIUtils.setClick(gameObject, "Button01", claim);

		GiftData gifts = Player.getPlayer(UserSerialization.ELocation.Home).Gifts;
		Transform grid = UnityUtils.getTransform(gameObject, "Grid");
		GameObject rowTemplate = UnityUtils.getTransform(grid.gameObject, "Row").gameObject;
		rowTemplate.SetActive(false);
		foreach (KeyValuePair<string, ObjectTemplate> pair in ObjectTemplate.Templates)
		{
			int count = gifts.getPending(pair.Key, true);
			if (count <= 0)
			{
				continue;
			}
			m_gifts.Add(pair.Value);
			GameObject row = NGUITools.AddChild(grid.gameObject, rowTemplate);
			row.name = pair.Key;
			row.SetActive(true);
			NGUIUtils.setLabel(row, "Label Name", pair.Value.Name);
			NGUIUtils.setLabel(row, "Label Count", "x" + count);
		}
		UIGrid uiGrid = grid.GetComponent<UIGrid>();
		if (uiGrid != null)
		{
			uiGrid.Reposition();
		}
	}

	private void claim()
	{
		if (m_closed)
		{
			return;
		}
		m_closed = true;
		BlurredBackBufferDeferred.Dispose(m_blurredBackground);
		m_blurredBackground = null;
		Destroy(gameObject);
		UIDispatcher.Instance.showHud(true);
		if (m_gifts.Count > 0)
		{
			WorldInstance.openBuildMenu(m_gifts[0]);
		}
		else
		{
			WorldDispatcher.setStartingLayer();
		}
	}
}
