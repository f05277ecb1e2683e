using System.Collections.Generic;

using Engine;
using UnityEngine;

namespace world
{
    /// <summary>
    /// The layer after a structure has been put down: the player may drag it to another place on
    /// the ground before letting go, which places it there. offset is where on the structure the
    /// pointer holds it (in ground units). A structure new from the build menu is bought as it is
    /// placed; one already owned (bought) is only moved, and the server keeps its new place (a
    /// wall's, with the walls).
    /// </summary>
    public class ObjectPlaced : Layer
    {
        private GameObject m_object;
        private Vector3 m_start;
        private Vector3 m_position;
        private Vector2 m_offset;
        private Plane m_groundPlane;
        private int m_id;
        private bool m_bought;

        public ObjectPlaced(GameObject obj, Vector3 position, Vector2 offset, bool bought = false)
        {
            m_bought = bought;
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
            if (!m_bought)
            {
                buy();
            }
            else if (WallManager.Instance.getWall(m_id) != null)
            {
                rpc.World.walls(WallManager.Instance.serializeWalls(), WallManager.Instance.serializeDestroyedWalls());
            }
            else
            {
                rpc.World.move(Engine.Patterns.Subscription.StateUtils.entry(m_object));
            }

            WorldInstance.LayerManager.removeLayer(this);
            WorldInstance.LayerManager.addLayer(new combat.Idle());
        }

        /// <summary>
        /// The structure is bought from the build menu with its place in the world as the server's
        /// data: its entry as WorldSerializer saves it (StateUtils.entry). The cap was checked when it was chosen from the menu; now it counts itself. A
        /// structure that cannot be paid for is taken away again.
        /// </summary>
        private void buy()
        {
            Dictionary<string, object> data = Engine.Patterns.Subscription.StateUtils.entry(m_object);
            StoredDataModule stored = m_object.GetComponent<StoredDataModule>();
            Player.getPlayer(UserSerialization.ELocation.Home).buy(stored.getTemplate(), true, onBuyComplete, m_object, false, data, Player.LOCATION_BUILD_MENU);
        }

        private static void onBuyComplete(Player.EBuyResult result, string itemId, object data)
        {
            if (result == Player.EBuyResult.Success)
            {
                UserSerialization.save();
            }
            else
            {
                ObjectManager.instance.destroy((GameObject)data, false);
            }
        }
    }
}
