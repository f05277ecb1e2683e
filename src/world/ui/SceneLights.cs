/*
 * Switches between the scene's directional lights and the children of a "StoreLights" object, so
 * that turning one set on turns the other off. The constructor picks the lights to control, and
 * dispose turns them back on.
 */
using UnityEngine;
using System.Collections.Generic;
using utils;

namespace world.ui
{
    public class SceneLights
    {
        private Light[] m_sceneLights;
        private GameObject m_storeLights;
        /// <summary>
        /// Becomes false when StoreLights is missing or when filtering leaves no lights; while
        /// false, enableSceneLights does nothing.
        /// </summary>
        private bool m_valid = true;

        public SceneLights()
        {
            m_sceneLights = Light.GetLights(LightType.Directional, 0);
            m_storeLights = GameObject.Find("StoreLights");
            m_valid = m_storeLights != null;
            if (m_valid && m_sceneLights.Length > 0)
            {
                List<Light> lights = new List<Light>();
                foreach (Light _light in m_sceneLights)
                {
                    // Lights that isParent places under StoreLights are dropped, so the store's
                    // own lights are never toggled as scene lights.
                    if (!UnityUtils.isParent(_light.transform, m_storeLights.transform))
                    {
                        lights.Add(_light);
                    }
                }

                m_sceneLights = lights.ToArray();
                if (lights.Count == 0) m_valid = false;
            }
        }

        public void dispose()
        {
            enableSceneLights(true);
            m_sceneLights = null;
            m_storeLights = null;
        }

        public void enableSceneLights(bool enabled)
        {
            if (m_valid)
            {
                foreach (Light _light in m_sceneLights)
                {
                    // Null-checked because a light may be destroyed after the constructor captured
                    // it.
                    if (_light != null)
                    {
                        _light.enabled = enabled;
                    }
                }

                if (m_storeLights != null)
                {
                    foreach (Transform t in m_storeLights.transform)
                    {
                        // Children get the opposite state: enableSceneLights(false) turns the
                        // scene lights off and activates each StoreLights child.
                        t.gameObject.SetActive(!enabled);
                    }
                }
            }
        }
    }
}
