using System.Collections.Generic;
using UnityEngine;
using utils;

namespace world.ui
{
	/// <summary>
	/// The page for a player without an alliance: the recommended alliances and the player's
	/// friends, one list at a time, each under its own page object and chosen by the button
	/// "Button " + its name. A list's rows are drawn by a wrap content as they scroll in.
	/// </summary>
	public class Join : BaseScreen
	{
		List<JoinScreen> m_lists;
		JoinScreen m_current;
		sw_UIWrapContent m_wrapContent;

		public Join(Transform parent, AllianceScreenController controller) : base(parent, controller)
		{
		}

		protected override GameObject CreateScreen()
		{
			GameObject screen = NGUIUtils.Create("UI/Game/Alliance Join", 1);
			Recommended recommended = new Recommended(this);
			m_lists = new List<JoinScreen> { recommended, new Friends(this, screen.getTransform("Alliance Friends").gameObject) };
			foreach (JoinScreen list in m_lists)
			{
				JoinScreen selected = list;
				NGUIUtils.setClick(screen, "Button " + list.Name, delegate { select(selected); });
			}
			m_current = recommended;
			return screen;
		}

		public override void activate(bool active)
		{
			base.activate(active);
			if (active)
			{
				select(m_current);
			}
		}

		void select(JoinScreen list)
		{
			m_current = list;
			foreach (JoinScreen other in m_lists)
			{
				m_screen.getTransform(other.Name).gameObject.SetActive(other == list);
			}
			list.init(onStart, onComplete);
		}

		/// <summary>
		/// No row until onComplete shows the list's: a list with no one to show keeps none.
		/// </summary>
		void onStart(bool valid)
		{
			GameObject page = m_screen.getTransform(m_current.Name).gameObject;
			page.setLabel("Label Invalid", string.Empty);
			foreach (Transform row in page.getTransform(m_current.ScrollName).gameObject.getTransform("Table"))
			{
				row.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// One row a controller, the rows past them hidden; with none the page says so.
		/// </summary>
		void onComplete(bool valid)
		{
			GameObject page = m_screen.getTransform(m_current.Name).gameObject;
			Transform scrollView = page.getTransform(m_current.ScrollName);
			Transform table = scrollView.gameObject.getTransform("Table");
			int count = m_current.Controllers.Count;
			for (int i = 0; i < table.childCount; i++)
			{
				Transform child = table.GetChild(i);
				child.gameObject.SetActive(i < count);
				if (i < count)
				{
					m_current.initChild(child);
				}
			}
			if (count == 0)
			{
				page.setLabel("Label Invalid", valid ? Localizer.lookup("alliances", "search_none", null) : string.Empty);
				return;
			}
			m_wrapContent = table.GetComponent<sw_UIWrapContent>();
			m_wrapContent.enabled = true;
			m_wrapContent.cullContent = false;
			m_wrapContent.OnUpdateItem = onUpdateItem;
			m_wrapContent.minIndex = -Mathf.Max(1, count - 1);
			m_wrapContent.maxIndex = 0;
			m_wrapContent.PopulateChildren(table);
			scrollView.GetComponent<UIScrollView>().ResetPosition();
		}

		void onUpdateItem(Transform item, int panelIndex, int logicalIndex)
		{
			if (logicalIndex < m_current.Controllers.Count)
			{
				m_current.Controllers[logicalIndex].init(item, logicalIndex);
			}
		}

		public override void dispose()
		{
			if (m_lists != null)
			{
				foreach (JoinScreen list in m_lists)
				{
					list.dispose();
				}
			}
			base.dispose();
		}
	}
}
