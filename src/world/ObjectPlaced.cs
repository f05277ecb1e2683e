using Engine;
using UnityEngine;

namespace world
{
    /// <summary>
    /// The layer after a structure has been bought and put down: the player may drag it to another
    /// place on the ground before letting go, which places it there. offset is where on the
    /// structure the pointer holds it (in ground units).
    /// </summary>
    public class ObjectPlaced : Layer
    {
        private GameObject m_object;
        private Vector3 m_start;
        private Vector3 m_position;
        private Vector2 m_offset;
        private Plane m_groundPlane;
        private int m_id;

        public ObjectPlaced(GameObject obj, Vector3 position, Vector2 offset)
        {
            m_object = obj;
            m_start = position;
            m_position = position;
            m_offset = offset;
            // Ground is the plane y = 0 with an upward normal.
            m_groundPlane = new Plane(Vector3.up, Vector3.zero);
        }

        public override void init()
        {
            base.init();
            m_id = m_object.GetInstanceID();
            WorldInput.instance.OnMove += this.onWorldInputMove;
            WorldInput.instance.OnEnd += this.onWorldInputEnd;
            WorldInput.instance.OnCancel += this.onWorldInputEnd;

            if (WorldDispatcher.instance.OnObjectStartMove != null)
            {
                WorldDispatcher.instance.OnObjectStartMove(m_id);
            }
        }

        public override void deinit()
        {
            WorldInput.instance.OnMove -= this.onWorldInputMove;
            WorldInput.instance.OnEnd -= this.onWorldInputEnd;
            WorldInput.instance.OnCancel -= this.onWorldInputEnd;
            base.deinit();
        }

        private void onWorldInputMove(Vector3 pos)
        {
            Ray ray = Camera.main.ScreenPointToRay(pos);
            float distance = 0f;
            if (!m_groundPlane.Raycast(ray, out distance))
            {
                return;
            }

            Vector3 from = m_position;
            m_position = ray.GetPoint(distance);
            m_position.x -= m_offset.x;
            m_position.z -= m_offset.y;
            m_object.transform.position = m_position;

            if (WorldDispatcher.instance.OnObjectPositionUpdated != null)
            {
                WorldDispatcher.instance.OnObjectPositionUpdated(m_id, from, m_position, false);
            }
        }

        /// <summary>
        /// Letting go places the structure where it is, and the world goes back to idle.
        /// </summary>
        private void onWorldInputEnd(Vector3 pos)
        {
            if (WorldDispatcher.instance.OnObjectMoved != null)
            {
                WorldDispatcher.instance.OnObjectMoved(m_id, m_start, m_position, true);
            }
            if (WorldDispatcher.instance.OnObjectPlace != null)
            {
                WorldDispatcher.instance.OnObjectPlace(m_id);
            }

            WorldInstance.LayerManager.removeLayer(this);
            WorldInstance.LayerManager.addLayer(new combat.Idle());
        }
    }
}
