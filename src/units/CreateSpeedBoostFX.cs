using UnityEngine;

namespace units
{
    /// <summary>
    /// Puts the speed boost effect on a unit (Object): the effect's prefab is made a child of it,
    /// drawn on the given layer. For a unit shown in the UI (display), the effect stays with the
    /// display object under parent.
    /// </summary>
    public class CreateSpeedBoostFX
    {
        private const string DEFAULT_TEMPLATE = "fx:prefabs/SpeedBoostFX";

        public GameObject Object;

        private int m_id;
        private Transform m_parent;
        private string m_template;
        private bool m_display;
        private int m_layer;

        public CreateSpeedBoostFX(int id, Transform parent, string template, bool display, int layer)
        {
            m_id = id;
            m_parent = parent;
            m_template = template != null ? template : DEFAULT_TEMPLATE;
            m_display = display;
            m_layer = layer;
        }

        /// <summary>
        /// Returns the effect made, or null without a unit to put it on.
        /// </summary>
        public GameObject execute()
        {
            GameObject target = Object;
            if (target == null && m_id != 0 && Engine.ObjectManager.instance != null)
            {
                Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(m_id);
                target = entry != null ? entry.obj : null;
            }
            if (target == null)
            {
                return null;
            }

            GameObject fx = (GameObject)UnityEngine.Object.Instantiate(utils.TemplateCache.getTemplate(m_template), target.transform.position, target.transform.rotation);
            fx.transform.parent = m_display && m_parent != null && target.transform.parent == null ? m_parent : target.transform;
            fx.transform.localScale = Vector3.one;
            utils.UnityUtils.SetLayer(fx, m_layer);
            return fx;
        }
    }
}
