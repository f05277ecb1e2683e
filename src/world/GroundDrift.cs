/*
 * Keeps the camera gliding after a pan by shrinking the step by 10% on each update until its
 * length is 0.1 or less, then replaces itself with combat.Idle. A new input start during the glide
 * switches to GroundStart instead.
 */
using Engine;
using UnityEngine;

namespace world
{
    public class GroundDrift : Layer
    {
        private Vector3 m_direction;

        public GroundDrift(Vector3 dir)
        {
            m_direction = dir;
        }

        public override void init()
        {
            base.init();
            WorldInput.instance.OnStart += this.onWorldInputStart;
        }

        public override void deinit()
        {
            WorldInput.instance.OnStart -= this.onWorldInputStart;
            base.deinit();
        }

        public override void update(float time)
        {
            base.update(time);

            // The decay is per update, not per second: a step of length 1 reaches 0.1 or less
            // after 22 updates.
            m_direction *= 0.9f;
            WorldCamera.instance.updatePos(m_direction);

            if (m_direction.magnitude <= 0.1f)
            {
                WorldInstance.LayerManager.removeLayer(this);
                WorldInstance.LayerManager.addLayer(new combat.Idle());
            }
        }

        private void onWorldInputStart(Vector3 pos)
        {
            WorldInstance.LayerManager.removeLayer(this);
            WorldInstance.LayerManager.addLayer(new GroundStart(pos));
        }
    }
}
