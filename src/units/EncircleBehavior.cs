/*
 * Steers a unit sideways around its target. Each update picks a clear point beside the owner, at
 * right angles to the line toward the target, and queues an impulse toward that point.
 */
using UnityEngine;
using Engine;
using world;
using UI;
using utils;
using settings;
using combat;

namespace units
{
    public class EncircleBehavior : Behavior
    {
        private float m_direction;

        public EncircleBehavior()
        {
            m_direction = -1;
        }

        public override void update(float time, int ownerId, int targetId, ObjectManager.Store ownerStore, ObjectManager.Store targetStore)
        {
            Vector3 targetPosition = targetStore.position;

            targetPosition -= ownerStore.position;
            targetPosition.Normalize();

            // Example: a target along +z gives a cross product of (-1,0,0), which m_direction -1
            // turns into (1,0,0).
            Vector3 pos = Vector3.Cross(targetPosition, Vector3.up);
            pos *= m_direction;
            pos += ownerStore.position;
            pos = WorldGrid.instance.getClearPos(ownerStore.position, pos, ownerId, 0, ownerStore.locomotor.Hover, false , ownerStore.unitAi.Large);

            Vector3 force = CombatUtils.getForce(ownerStore, pos);
            Quaternion facing = CombatUtils.getFacing(ownerStore);
            CombatInstance.EventQueue.addEvent(new ImpulseTo(ownerId, force, facing));     
        }  
    }
}
