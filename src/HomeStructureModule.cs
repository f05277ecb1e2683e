/*
 * Registers a home structure as a player unit and keeps its world-grid spawner footprint in step
 * with where the structure stands and how it is turned. Start registers it and subscribes to the
 * dispatcher's move and rotate events. OnDestroy undoes both steps in the reverse order. A move
 * removes the footprint at the old position and adds it at the new one. A rotation removes and
 * re-adds only the spawner, using the old and then the new rotation at the current position.
 */
using utils;
using world;
using Engine.Utility;
using settings;

using UnityEngine;

using Math = System.Math;
using Random = UnityEngine.Random;
using RayHitInfo = Engine.Utility.RayHitInfo;

public class HomeStructureModule : StructureModule
{
    protected override void Start()
    {
        Engine.ObjectManager.instance.registerPlayerUnit(gameObject);
        WorldDispatcher.instance.OnObjectMoved += onObjectMoved;
        WorldDispatcher.instance.OnObjectRotated += onObjectRotated;
        base.Start();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        WorldDispatcher.instance.OnObjectMoved -= onObjectMoved;
        WorldDispatcher.instance.OnObjectRotated -= onObjectRotated;
        Engine.ObjectManager.instance.unregisterPlayerUnit(gameObject);
    }

    /// <summary>
    /// Events for other objects are filtered out by instance id. Removal at the old position runs
    /// before addition at the new one, and the placed flag is not read.
    /// </summary>
    private void onObjectMoved(int id, Vector3 from, Vector3 to, bool placed)
    {
        if (id == gameObject.GetInstanceID())
        {
            addToWorld(false, from);
            addToWorld(true, to);
        }
    }

    private void onObjectRotated(int id, Quaternion from, Quaternion to)
    {
        if (id == gameObject.GetInstanceID())
        {
            updateSpawner(false, gameObject.transform.position, from);
            updateSpawner(true, gameObject.transform.position, to);
        }
    }

    /// <summary>
    /// Overriding this makes every base add or remove also update the spawner, using the
    /// transform's current rotation.
    /// </summary>
    protected override void addToWorld(bool add, Vector3 pos)
    {
        base.addToWorld(add, pos);

        updateSpawner(add, pos, gameObject.transform.rotation);
    }

    private void updateSpawner(bool add, Vector3 pos, Quaternion rot)
    {
        var dataModule = gameObject.GetComponent<StoredDataModule>();
        var objTemplate = dataModule.getTemplate();

        // Only templates with an extra cell radius or extra cells get a spawner entry. The (int)
        // casts truncate toward zero, so x = 3.7 lands on cell 3 and x = -0.5 on cell 0.
        if (objTemplate.AdditionalCellRadius != 0 || objTemplate.AdditionalCells != Vector2.zero)
        {
            WorldGrid.instance.spawner(gameObject.GetInstanceID(), (int)pos.x, (int)pos.z, objTemplate, rot, add);
        }
    }
}
