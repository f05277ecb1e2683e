using UnityEngine;

namespace fx
{
    /// <summary>
    /// A repair drone hovering over the mech it repairs: it circles the middle of the mech's
    /// renderers, bobbing, and is tinted through its LUT row.
    /// </summary>
    public class RepairDroneBehaviour : MonoBehaviour
    {
        private const float ORBIT_SPEED = 1.5f;     // radians per second
        private const float BOB_SPEED = 3f;
        private const float BOB_HEIGHT = 0.1f;

        public Renderer[] DisplayObjectRenderers;

        private float m_angle;

        void Start()
        {
            // Each drone starts at its own place on the circle.
            m_angle = Random.Range(0f, Mathf.PI * 2f);
        }

        /// <summary>
        /// The drone's materials read their colours from row lutIndex of the LUT texture; the 0.5
        /// points at the middle of the row.
        /// </summary>
        public void SetLUT(int lutIndex)
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                r.material.SetFloat("_LUTIndex", lutIndex + 0.5f);
            }
        }

        void Update()
        {
            if (DisplayObjectRenderers == null || DisplayObjectRenderers.Length == 0)
            {
                return;
            }

            Bounds bounds = new Bounds();
            bool first = true;
            foreach (Renderer r in DisplayObjectRenderers)
            {
                if (r == null)
                {
                    continue;
                }
                if (first)
                {
                    bounds = r.bounds;
                    first = false;
                }
                else
                {
                    bounds.Encapsulate(r.bounds);
                }
            }
            if (first)
            {
                return;
            }

            m_angle += ORBIT_SPEED * Time.deltaTime;
            float radius = Mathf.Max(bounds.extents.x, bounds.extents.z);
            Vector3 pos = bounds.center;
            pos.x += Mathf.Cos(m_angle) * radius;
            pos.z += Mathf.Sin(m_angle) * radius;
            pos.y = bounds.max.y + Mathf.Sin(m_angle * BOB_SPEED) * BOB_HEIGHT;
            transform.position = pos;
            transform.LookAt(bounds.center);
        }
    }
}
