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

            // The structure stands on whole cells, as the grid counts them ((int)x, (int)z).
            Vector3 point = ray.GetPoint(distance);
            moveTo(new Vector3(Mathf.Floor(point.x - m_offset.x), 0f, Mathf.Floor(point.z - m_offset.y)));
        }

        private void moveTo(Vector3 to)
        {
            Vector3 from = m_position;
            m_position = to;
            m_object.transform.position = m_position;

            if (WorldDispatcher.instance.OnObjectPositionUpdated != null)
            {
                WorldDispatcher.instance.OnObjectPositionUpdated(m_id, from, m_position, false);
            }
        }

        /// <summary>
        /// Letting go places the structure where it is, if the grid takes its footprint there (a
        /// wall's one cell), and the world goes back to idle. Elsewhere nothing is saved: a new
        /// structure stays held, a moved one goes back to where it stood.
        /// </summary>
        private void onWorldInputEnd(Vector3 pos)
        {
            StoredDataModule stored = m_object.GetComponent<StoredDataModule>();
            settings.ObjectTemplate template = stored != null ? stored.getTemplate() : null;
            bool free = WorldGrid.instance.validForBuild(m_id, template, (int)m_position.x, (int)m_position.z, m_object.transform.rotation, template != null ? template.Size : 1);
            if (!free)
            {
                if (!m_bought)
                {
                    return;
                }
                moveTo(m_start);
            }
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
            else if (free && WallManager.Instance.getWall(m_id) != null)
            {
                rpc.World.walls(WallManager.Instance.serializeWalls(), WallManager.Instance.serializeDestroyedWalls());
            }
            else if (free)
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
