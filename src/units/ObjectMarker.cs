/*
 * Base for markers that keep a UI screen placed over a world object. Each view change converts the
 * object's world position to UI coordinates and applies m_depth as z. Unless a subclass turns off
 * Clamp, it first clamps the point so a box m_width by m_height stays within a screen 768 units
 * tall whose width follows the main camera's aspect.
 */
using UnityEngine;

using utils;
using UI;

namespace units
{
    public class ObjectMarker : MonoBehaviour
    {
        protected GameObject m_screen;
        protected float m_depth;
        protected float m_width = 450.0f;
        protected float m_height = 200.0f;

        protected virtual void Start()
        {
            useGUILayout = false;
            UIDispatcher.Instance.OnViewChanged += onViewChanged;
        }

        protected virtual void OnDestroy()
        {
            UIDispatcher.Instance.OnViewChanged -= onViewChanged;
        }

		protected virtual bool Clamp {
			get { return true; }
		}

        protected void onViewChanged()
        {
            if (m_screen != null)
            {
				var dpos = NGUIUtils.convertToScreen(gameObject.transform.position);
				if (Clamp) {
	                // With a 16:9 aspect, halfWidth is 682.67, so a 450-wide screen's x is clamped
	                // to ±457.67 and a 200-high screen's y to ±284.
	                var halfWidth = 768.0f * UnityEngine.Camera.main.aspect * 0.5f;
	                dpos.x = Mathf.Clamp(dpos.x, -halfWidth + m_width * 0.5f, halfWidth - m_width * 0.5f);
	
	                var halfHeight = 384.0f;
	                dpos.y = Mathf.Clamp(dpos.y, -halfHeight + m_height * 0.5f, halfHeight - m_height * 0.5f);
				}

                dpos.z = m_depth;
                m_screen.transform.localPosition = dpos;
            }
        }
    }
}
