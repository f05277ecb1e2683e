/*
 * Runs the alliance search screen. CreateScreen builds the prefab and a Search helper, and each
 * activation restarts the search with this screen's callbacks. onComplete then fills a recyclable
 * list from Search.Controllers, or shows a no-results message.
 */
using System;
using net;
using UnityEngine;
using utils;
using world.alliance;

namespace world.ui
{
    public class SearchOthers : BaseScreen
    {
        sw_UIWrapContent m_wrapContent;
        Search m_search;
        Transform m_invalid;
        
        public SearchOthers(Transform parent, AllianceScreenController controller)
            : base(parent, controller)
        {
        }

        protected override GameObject CreateScreen()
        {
            GameObject screen = NGUIUtils.Create("UI/Game/Alliance Search", 1);

            m_search = new Search(this, screen);

            m_invalid = screen.getTransform("Label Invalid");
            m_invalid.gameObject.SetActive(false);

            return screen;
        }

        public override void activate(bool active)
        {
            base.activate(active);

            if (active)
            {
                // init runs on every activation, not just the first, so returning to the screen
                // starts the search again.
                m_search.init(onStart, onComplete);
            }
        }

        /// <summary>
        /// This screen always reports that joining is not allowed.
        /// </summary>
        public override bool AllowJoin { get { return false; } }

        void onStart(bool valid)
        {
        }

        void onComplete(bool valid)
        {
            // The wrap content is looked up again on each completion, and OnUpdateItem is assigned
            // rather than added, so repeated searches do not stack handlers.
            m_wrapContent = m_screen.GetComponentInChildren<sw_UIWrapContent>();
            m_wrapContent.enabled = true;
            m_wrapContent.cullContent = false;
            m_wrapContent.OnUpdateItem = onUpdateItem;

			Transform scrollView = m_screen.getTransform("Scroll View");
            UIScrollView scroll = scrollView.GetComponent<UIScrollView>();

			Transform table = scrollView.gameObject.getTransform("Table");

            // Rows beyond the result count are hidden, and the Search helper sets up the rest.
            for (int i = 0; i < table.childCount; i++)
            {
                Transform child = table.GetChild(i);

                bool active = i < m_search.Controllers.Count;
                child.gameObject.SetActive(active);

                if (!active)
                    continue;

                m_search.initChild(child);
            }

			m_invalid.gameObject.SetActive(m_search.Controllers.Count == 0);

            if (m_search.Controllers.Count > 0)
            {
				m_invalid.gameObject.SetActive(false);

                // Uses the same range rule as the profile list: 3 results give -2..0, and a single
                // result gives -1.
                m_wrapContent.minIndex = -Mathf.Max(1, m_search.Controllers.Count - 1);
                m_wrapContent.maxIndex = 0;
                m_wrapContent.PopulateChildren(table);
                scroll.ResetPosition();
                scroll.currentMomentum = Vector3.zero;
            }
            else
            {
				m_invalid.gameObject.SetActive(true);
            	// No results were returned.
                string invalid = m_search.getNoneMessage(valid);
                m_screen.setLabel("Label Invalid", invalid);
            }
        }

        void onUpdateItem(Transform item, int panelIndex, int logicalIndex)
        {
            if (logicalIndex < m_search.Controllers.Count)
            {
                m_search.Controllers[logicalIndex].init(item, logicalIndex);
            }
        }
    }
}
