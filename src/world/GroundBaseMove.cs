/*
 * Base for input layers that pan the world camera by dragging on the ground. Each screen position
 * is cast as a ray from the main camera onto the horizontal plane through the origin. move sends
 * the change in that ground point since the last call to WorldCamera.updatePos.
 */
using Engine;
using UnityEngine;

namespace world
{
    public class GroundBaseMove : Layer
    {
        private Plane m_groundPlane;
        private Vector3 m_currentGroundPos;
        private Vector3 m_currentDelta;

        protected Vector3 CurrentDelta { get { return m_currentDelta; } }

        public GroundBaseMove(Vector3 anchor, Vector3 pos)
        {
            m_groundPlane = new Plane(Vector3.up, Vector3.zero);
            this.groundPos(pos);
        }

        /// <summary>
        /// If the ground point under the pointer moves from (2,0,3) to (5,0,3), the camera receives
        /// (3,0,0), and that value is kept in CurrentDelta.
        /// </summary>
        protected void move(Vector3 pos)
        {
            Vector3 lastWorldPos = m_currentGroundPos;
            groundPos(pos);

            m_currentDelta = m_currentGroundPos;
            m_currentDelta -= lastWorldPos;
            WorldCamera.instance.updatePos(m_currentDelta);
            groundPos(pos);    // so m_currentGroundPos doesn't include the delta added by the camera movement
        }

        private void groundPos(Vector3 pos)
        {
            Ray ray = Camera.main.ScreenPointToRay(pos);
            float distance = 0f;
            if (m_groundPlane.Raycast(ray, out distance))
            {
                m_currentGroundPos = ray.GetPoint(distance);
            }
            else
            {
                // If the ray misses the plane, the origin is used, so the next delta is measured
                // to or from the origin.
                m_currentGroundPos = Vector3.zero;
            }
        }
    }
}
