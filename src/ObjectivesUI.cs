using UnityEngine;
using settings;
using UI;
using utils;
using world;

/// <summary>
/// The objective panel of the home base's HUD: the first objective of the config that is open to
/// the player (its trigger holds) and whose reward is not collected yet, with its name and its
/// description (once done, the offer to collect); the panel is hidden when there is none. Tapping
/// it runs the objective's "show me", or collects a done one's reward. It is shown again whenever
/// the objectives, the world or the player change.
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
		Player player = Player.getPlayer(UserSerialization.ELocation.Home);
		if (ObjectivesTemplate.Templates != null && player != null)
		{
			foreach (ObjectivesTemplate template in ObjectivesTemplate.Templates)
			{
				if (template.willTrigger(null) && player.Objectives.getState(template) != ObjectivesTemplate.TRACKING_COLLECT)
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
			NGUIUtils.setLabel(m_panel, "Label Desc", isDone() ? Localizer.lookup("ui", "objectiveCollect") : m_current.Desc);
		}
	}

	private bool isDone()
	{
		return Player.getPlayer(UserSerialization.ELocation.Home).Objectives.getState(m_current) == ObjectivesTemplate.TRACKING_DONE;
	}

	/// <summary>
	/// A done objective's tap collects its reward; any other runs its "show me".
	/// </summary>
	private void onClicked()
	{
		if (m_current == null)
		{
			return;
		}
		if (isDone())
		{
			Player.getPlayer(UserSerialization.ELocation.Home).Objectives.collect(m_current);
		}
		else
		{
			m_current.showMe();
		}
	}
}
