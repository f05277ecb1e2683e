using UnityEngine;
using utils;

namespace zonewar
{
	/// <summary>
	/// The zone war screen's view of the war's state: its hint and the time left. The last view
	/// made is the screen's; SetFromState shows a new state on it.
	/// </summary>
	public class View
	{
		private static View s_current;

		private GameObject m_screen;

		public View(ZoneWarScreenController controller, MetaState state)
		{
			m_screen = controller.gameObject;
			s_current = this;
			show(state);
		}

		public static void SetFromState(MetaState state)
		{
			if (s_current != null && s_current.m_screen != null)
			{
				s_current.show(state);
			}
		}

		private void show(MetaState state)
		{
			NGUIUtils.setLabel(m_screen, "Label Hint", state.getHint());
			NGUIUtils.setLabel(m_screen, "Label Time", state.getRemainingTime());
		}
	}
}
