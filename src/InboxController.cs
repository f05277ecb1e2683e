using System;
using System.Collections.Generic;
using UnityEngine;
using UI;
using utils;
using world.alliance;

/// <summary>
/// The inbox screen: the messages of the player's inbox (those SocialNotifs holds), newest first,
/// one row each with its header, its text and how long ago it came. Opening it hides the inbox
/// menu's badge; closing it shows the badge again and calls the handler given to Create.
/// </summary>
public class InboxController : MonoBehaviour
{
	private SocialNotifs m_notifs;
	private Action m_onClosed;
	private GameObject m_blurredBackground;
	private bool m_closed = false;

	public static void Create(SocialNotifs notifs, Action onClosed)
	{
		GameObject obj = NGUIUtils.Create("UI/Game/Inbox", NGUIUtils.ANCHOR_WINDOWS);
		InboxController controller = obj.AddComponent<InboxController>();
		controller.m_notifs = notifs;
		controller.m_onClosed = onClosed;
		NGUIUtils.setTarget(obj, obj);
	}

	private void Start()
	{
		m_blurredBackground = BlurredBackBufferDeferred.Create(null, Camera.main);
		BlurredBackBufferDeferred blur = m_blurredBackground.GetComponent<BlurredBackBufferDeferred>();
		blur.ExcludeFromBlur(gameObject);
		blur.Parent = transform;
		blur.Depth = 0;

		NGUIUtils.setLabel(gameObject, "Label Title", Localizer.lookup("ui", "inbox_header"));
		NGUIUtils.setClick(gameObject, "Button Close", close);
		m_notifs.toggle();
		fill();
	}

	private void fill()
	{
		List<Dictionary<string, object>> messages = new List<Dictionary<string, object>>();
		List<object> data = m_notifs.InboxData as List<object>;
		if (data != null)
		{
			foreach (object entry in data)
			{
				Dictionary<string, object> message = entry as Dictionary<string, object>;
				if (message != null)
				{
					messages.Add(message);
				}
			}
		}
		messages.Sort((a, b) => stamp(b).CompareTo(stamp(a)));

		Transform grid = UnityUtils.getTransform(gameObject, "Grid");
		GameObject rowTemplate = UnityUtils.getTransform(grid.gameObject, "Row").gameObject;
		rowTemplate.SetActive(false);

		Transform empty = UnityUtils.getTransform(gameObject, "Label Empty");
		empty.gameObject.SetActive(messages.Count == 0);
		if (messages.Count == 0)
		{
			NGUIUtils.setLabel(gameObject, "Label Empty", Localizer.lookup("ui", "inbox_empty"));
			return;
		}
		long now = TimeUtils.getServerTime();
		int index = 0;
		foreach (Dictionary<string, object> message in messages)
		{
			GameObject row = NGUITools.AddChild(grid.gameObject, rowTemplate);
			row.name = index.ToString("D3");
			row.SetActive(true);
			string type = message.ContainsKey("type") ? message["type"].ToString() : string.Empty;
			string sender = settings.SettingsReader.getPossibleString(message, "sender");
			string header = Alliance.getMessageHeader(message) ?? Localizer.lookup("ui", "inbox_" + type);
			string body = Alliance.getMessageBody(message, sender) ?? settings.SettingsReader.getPossibleString(message, "message");
			NGUIUtils.setLabel(row, "Label Header", header);
			NGUIUtils.setLabel(row, "Label Desc", body ?? string.Empty);
			if (message.ContainsKey("stamp"))
			{
				NGUIUtils.setLabel(row, "Label Time", TimeUtils.format(now - stamp(message)));
			}
			++index;
		}
		UIGrid uiGrid = grid.GetComponent<UIGrid>();
		if (uiGrid != null)
		{
			uiGrid.Reposition();
		}
	}

	private static long stamp(Dictionary<string, object> message)
	{
		return message.ContainsKey("stamp") ? Convert.ToInt64(message["stamp"]) : 0;
	}

	private void close()
	{
		if (m_closed)
		{
			return;
		}
		m_closed = true;
		m_notifs.toggle();
		BlurredBackBufferDeferred.Dispose(m_blurredBackground);
		m_blurredBackground = null;
		Destroy(gameObject);
		if (m_onClosed != null)
		{
			m_onClosed();
		}
	}
}
