/*
 * Builds a popup that lists the defense merits earned from an attack. CreateAttackLog instantiates
 * the prefab and stores the reward mask, the attacker's rank and the close callback. Start turns
 * each set bit of the mask into a labeled row. Closing destroys the screen, which fires the close
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;
using utils;

namespace world.ui
{
	public class AttackLogController : MonoBehaviour
    {
        public delegate void OnEvent();

        public GameObject MainScreen;
        public int Rewards;
        public int AttackerCommandRank;
        public OnEvent OnClosed;
    
        List<ItemController> m_itemControllers;
        GameObject m_firstItem;
        GameObject m_template;
        UIGrid m_grid;

        /// <summary>
        /// The fields are assigned right after AddComponent and before Unity calls Start, so Start
        /// already sees them.
        /// </summary>
        public static void CreateAttackLog(int rewards, int attackerCommandRank, OnEvent onClosed)
        {
            GameObject obj = NGUIUtils.Create("UI/Game/AttackLog", 1);

            AttackLogController controller = obj.AddComponent<AttackLogController>();
            controller.MainScreen = obj;
			controller.Rewards = rewards;
			controller.AttackerCommandRank = attackerCommandRank;
            controller.OnClosed = onClosed;
            NGUIUtils.setTarget(obj, obj);
        }

        void Start()
        {
            MainScreen.convertStrings();
            GameObject table = GameObject.Find("TableView");
            m_grid = (UIGrid)table.GetComponentInChildren(typeof(UIGrid));
            m_grid.sorting = UIGrid.Sorting.None;

            // Only the first existing row is taken. It is filled for the first entry and is also
            // kept as the template that later rows copy.
            foreach (Transform child in m_grid.gameObject.transform) // configure first item
            {
                m_firstItem = child.gameObject;
                m_template = m_firstItem;
                break;
            }

            getList();

            // With no rewards the lone template row is hidden and the loop below fills nothing.
            m_firstItem.SetActive(0 < m_itemControllers.Count);

            foreach (ItemController controller in m_itemControllers)
            {
                GameObject item;
                if (m_firstItem != null)
                {
                    item = m_firstItem;
                    m_firstItem = null;
                }
                else
                {
                    item = m_template.copy();
                }
                item.setLabel("Label Name", controller.Template.Locale);
                item.setLabel("Label Desc", controller.Template.Desc);
				item.setLabel("Label Reward", controller.Template.calcReward(AttackerCommandRank).ToString());
            }
            m_grid.Reposition();
        }

        void getList()
        {
            m_itemControllers = new List<ItemController>();
            // Rewards is read as a 32-bit mask in which bit i selects defense template i. For
            // example, Rewards = 5 sets bits 0 and 2, so templates 0 and 2 are listed in that
            // order.
            for (int i = 0; i < 32; ++i)
            {
                if ((Rewards & (1 << i)) != 0)
                {
                    ItemController controller = new ItemController();
                    controller.Template = settings.MeritTemplate.getDefenseTemplate(i);
                    m_itemControllers.Add(controller);
                }
            }
        }

        void OnDestroy()
        {
            m_itemControllers = null;
            OnClosed();
        }

        /// <summary>
        /// MainScreen is the object this component sits on. Destroying it also destroys the
        /// component, which runs OnDestroy and so calls OnClosed.
        /// </summary>
        void OnClose(object data)
        {
            Destroy(MainScreen);
            MainScreen = null;
        }

        class ItemController
        {
            public settings.MeritTemplate Template;
        }
    }
}
