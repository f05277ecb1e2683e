/*
 * Tracks one loading spinner in a static field. Create instantiates the prefab and replaces the
 * stored reference, IsActive tests that reference, and Destroy removes the object and clears the
 * field, doing nothing when no spinner is stored.
 */
using UnityEngine;

using utils;

namespace UI
{
    public class Spinner
    {
        private static GameObject m_spinner;

        public Spinner()
        {
        }
    
        public static GameObject Create()
        {
             m_spinner = NGUIUtils.Create("UI/Game/Spinner", 1);
             return m_spinner;
        }

        public static bool IsActive()
        {
            return m_spinner != null;
        }

        public static void Destroy()
        {
            if (m_spinner == null)
            {
                return;
            }

            GameObject.Destroy(m_spinner);
            m_spinner = null;
        }
    }
}
