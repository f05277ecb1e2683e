using UnityEngine;
using utils;

namespace world.ui
{
	/// <summary>
	/// One page of the alliance and social screens, under the parent given. The page is built by
	/// CreateScreen the first time it is activated and filled by initScreen; activate then shows or
	/// hides it. The controller is the alliance screen, which restart reads again after a change.
	/// </summary>
	public abstract class BaseScreen
	{
		protected GameObject m_screen;
		protected AllianceScreenController m_controller;
		private Transform m_parent;

		public BaseScreen(Transform parent, AllianceScreenController controller)
		{
			m_parent = parent;
			m_controller = controller;
		}

		public AllianceScreenController Controller
		{
			get { return m_controller; }
		}

		/// <summary>
		/// Whether the alliances listed on this page can be joined from it.
		/// </summary>
		public virtual bool AllowJoin
		{
			get { return true; }
		}

		protected abstract GameObject CreateScreen();

		/// <summary>
		/// Lays the page's tables out again once its rows and labels are set.
		/// </summary>
		public virtual void initScreen()
		{
			foreach (UITable table in m_screen.GetComponentsInChildren<UITable>())
			{
				table.repositionNow = true;
			}
		}

		public virtual void activate(bool active)
		{
			if (active && m_screen == null)
			{
				m_screen = CreateScreen();
				m_screen.transform.parent = m_parent;
				initScreen();
			}
			show(active);
		}

		protected void show(bool visible)
		{
			if (m_screen != null)
			{
				m_screen.SetActive(visible);
			}
		}

		public virtual void dispose()
		{
			if (m_screen != null)
			{
				Object.Destroy(m_screen);
				m_screen = null;
			}
			m_controller = null;
		}
	}
}
