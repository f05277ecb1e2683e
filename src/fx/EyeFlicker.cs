/*
 * Makes an object flicker before it stays visible. setActive(true) hides the object, and after 1.5
 * seconds a chain of ProcessManager callbacks toggles it. Each callback counts down from 8 to 13,
 * and the last one shows the object for good.
 */
using UnityEngine;

namespace fx
{
    public class EyeFlicker : MonoBehaviour
    {
        float m_flickers;
        float m_maxFlickers;
        bool m_active;
        bool m_destroyed;

        void Start()
        {
            useGUILayout = false;
            // The component is disabled, so the flicker runs only through callbacks, not through
            // Unity's frame loop.
            enabled = false;
            m_destroyed = false;
        }

        void OnDestroy()
        {
            m_destroyed = true;
        }

        public void setActive(bool active)
        {
            if (active)
            {
                m_flickers = UnityEngine.Random.Range(8, 14);
                m_maxFlickers = m_flickers;
                m_active = false;

                gameObject.SetActive(false);

                Engine.ProcessManager.instance.addCallback(1.5f, onFlicker, null);
            }
        }

        void onFlicker(object data)
        {
            // Stops callbacks that are still queued after the component is destroyed.
            if (m_destroyed)
                return;

            if (gameObject != null)
            {
                m_flickers--;

                if (m_flickers <= 0)
                {
                    gameObject.SetActive(true);
                }
                else
                {
                    // lerp rises toward 1, so gaps start near the 0.02 second floor and then
                    // lengthen. With 10 flickers, the first gap uses lerp 0.1: 0.01 to 0.025
                    // seconds, clamped to 0.02 to 0.025.
                    float lerp = 1f - m_flickers / m_maxFlickers;

                    float nextWait = Mathf.Clamp(UnityEngine.Random.Range(0.100f, 0.250f) * lerp, 0.020f, 1.000f);

                    Engine.ProcessManager.instance.addCallback(nextWait, onFlicker, null);

                    m_active = !m_active;
                    gameObject.SetActive(m_active);
                }
            }
        }
    }
}
