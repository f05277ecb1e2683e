/*
 * Pushes an owner unit sideways around a target, so that from the target the owner lies toward a
 * chosen side of the line from a fixed start point to the target. Each update compares the owner's
 * bearing with that side direction. When they differ, it queues an impulse toward a cleared spot
 * beside the owner.
 */
namespace units
{
    public class SplitBehavior : units.Behavior
    {
        UnityEngine.Vector3 m_startingPos;
        float m_direction;
        public SplitBehavior(UnityEngine.Vector3 pos, bool direction)
        {
            m_startingPos = pos;
            // true gives -1 and false gives +1. With forward (0,0,1), Cross(forward, up) is
            // (-1,0,0), so +1 pushes toward -X.
            m_direction = direction ? -1 : 1;
        }
        public override void update(float time, int ownerId, int targetId, Engine.ObjectManager.Store ownerStore, Engine.ObjectManager.Store targetStore)
        {
            UnityEngine.Vector3 ownerDir = targetStore.position;
            ownerDir -= m_startingPos;
            ownerDir = UnityEngine.Vector3.Cross(ownerDir, UnityEngine.Vector3.up);
            ownerDir.Normalize();
            ownerDir *= m_direction;
            UnityEngine.Vector3 pos = targetStore.position + ownerDir;
            ownerDir = pos;
            ownerDir -= targetStore.position;
            ownerDir.Normalize();
            UnityEngine.Vector3 vec = ownerStore.position;
            vec -= targetStore.position;
            vec.Normalize();
            // dot is the cosine between the two directions. Below 0.8 (about 37 degrees), an
            // impulse is queued, and this repeats on every update until the owner is within that
            // angle.
            float dot = UnityEngine.Vector3.Dot(vec, ownerDir);

            if (dot < 0.8f)
            {
                UnityEngine.Vector3 diff = UnityEngine.Vector3.Cross(ownerStore.forward, UnityEngine.Vector3.up);
                diff *= m_direction;
                UnityEngine.Vector3 splitPos = ownerStore.position + diff;
                splitPos = world.WorldGrid.instance.getClearPos(ownerStore.position, splitPos, ownerId, 0, ownerStore.locomotor.Hover, false, ownerStore.unitAi.Large);
                UnityEngine.Vector3 impulseForce = combat.CombatUtils.getForce(ownerStore, splitPos);
                UnityEngine.Quaternion rot = combat.CombatUtils.getFacing(ownerStore);

                CombatInstance.EventQueue.addEvent(new combat.ImpulseTo(ownerId, impulseForce, rot));
            }
        }
    }
}
