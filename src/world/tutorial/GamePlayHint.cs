using System.Collections.Generic;
using UnityEngine;

using settings;
using utils;

namespace world.tutorial
{
	/// <summary>
	/// A hint that a tutorial step puts up during play (TutorialManager makes it from the step's
	/// data, by the subclass its "Class" names). The data may give the hint's text ("Text", a
	/// "table:key" string), a "Delay" before it shows and a "Duration" it stays (0: until the
	/// hint is disposed). Subclasses add the condition that ends their hint.
	/// </summary>
	public class GamePlayHint
	{
		public const string PREFAB = "UI/Game/GamePlayHint";

		protected Dictionary<string, object> m_data;
		protected GameObject m_hint;

		private string m_text;
		private float m_delay;
		private float m_duration;
		private float m_time;
		private bool m_done;

		public virtual void init(object data)
		{
			m_data = data as Dictionary<string, object>;
			m_text = SettingsReader.getPossibleString(m_data, "Text");
			m_delay = SettingsReader.getPossibleFloat(m_data, "Delay", 0f);
			m_duration = SettingsReader.getPossibleFloat(m_data, "Duration", 0f);
			m_time = 0f;
			m_done = false;
		}

		public virtual void update(float time)
		{
			if (m_done)
			{
				return;
			}

			m_time += time;
			if (m_hint == null && m_time >= m_delay)
			{
				show();
			}
			if (m_hint != null && m_duration > 0f && m_time >= m_delay + m_duration)
			{
				hide();
				m_done = true;
			}
		}

		public virtual void dispose()
		{
			hide();
			m_done = true;
			m_data = null;
		}

		protected virtual void show()
		{
			m_hint = NGUIUtils.Create(PREFAB, 1);
			if (m_text != null)
			{
				NGUIUtils.setLabel(m_hint, "Label", Localizer.lookup(m_text, null));
			}
		}

		protected void hide()
		{
			if (m_hint != null)
			{
				GameObject.Destroy(m_hint);
				m_hint = null;
			}
		}
	}
}
