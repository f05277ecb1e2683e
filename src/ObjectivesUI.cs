using UnityEngine;
using settings;
using UI;
using utils;
using world;

/// <summary>
/// The objective panel of the home base's HUD: the first objective of the config that is open to
/// the player (its trigger holds) and not completed yet, with its name and description; the
/// panel is hidden when there is none. Tapping it runs the objective's "show me". It is shown
/// again whenever the objectives, the world or the player change.
/// </summary>
public class ObjectivesUI
{
	private GameObject m_panel;
	private ObjectivesTemplate m_current;

	public ObjectivesUI(GameObject panel)
	{
		m_panel = panel;
		NGUIUtils.setClick(m_panel, onClicked, true);
		UIDispatcher.Instance.OnObjectivesUpdated += refresh;
		UIDispatcher.Instance.OnUpdatePlayerUI += refresh;
		WorldDispatcher.instance.OnWorldUpdated += refresh;
		refresh();
	}

	public void dispose()
	{
		UIDispatcher.Instance.OnObjectivesUpdated -= refresh;
		UIDispatcher.Instance.OnUpdatePlayerUI -= refresh;
		if (WorldDispatcher.instance != null)
		{
			WorldDispatcher.instance.OnWorldUpdated -= refresh;
		}
		m_panel = null;
		m_current = null;
	}

	private void refresh()
	{
		if (m_panel == null)
		{
			return;
		}
		m_current = null;
		if (ObjectivesTemplate.Templates != null)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			foreach (ObjectivesTemplate template in ObjectivesTemplate.Templates)
			{
				if (template.willTrigger(null) && !template.complete(player))
				{
					m_current = template;
					break;
				}
			}
		}

		m_panel.SetActive(m_current != null);
		if (m_current != null)
		{
			NGUIUtils.setLabel(m_panel, "Label Name", m_current.Name);
			NGUIUtils.setLabel(m_panel, "Label Desc", m_current.Desc);
		}
	}

	private void onClicked()
	{
		if (m_current != null)
		{
			m_current.showMe();
		}
	}
}
