/*
 * Base unit behavior whose per-frame update, given both units' ids and stores, does nothing unless
 * overridden.
 */
using UnityEngine;
using Engine;
using world;

namespace units
{
    public class Behavior
    {
        public Behavior() { }

        public virtual void update(float time, int ownerId, int targetId, ObjectManager.Store store, ObjectManager.Store targetStore) { }
    }
}
