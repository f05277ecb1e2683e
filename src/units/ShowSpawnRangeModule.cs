/*
 * Trigger-range display that adds a spawner hint decal. Each createChildDecals call instantiates
 * the hint template 0.05 above the object, parents and tags it, takes its material for tinting,
 * and then lets the base build the range decal.
 */
using utils;
using settings;
using world;
using combat;

using UnityEngine;

using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Time = UnityEngine.Time;
using Transform = UnityEngine.Transform;
using Vector3 = UnityEngine.Vector3;

namespace units
{
    public class ShowSpawnRangeModule : ShowTriggerRangeModule
    {
        protected override void createChildDecals(WeaponTemplate weaponTemplate, float range)
        {
            // create a range finder
            var tmplt = TemplateCache.getTemplate("UI/3D/SpawnerHint");
            m_decalObject = (GameObject)Object.Instantiate(tmplt, transform.position + new Vector3(0, 0.05f, 0), transform.rotation);
            m_decalObject.transform.parent = gameObject.transform;
            m_decalObject.tag = "fx";

            // The material is taken only when the hint has a MeshRenderer. Otherwise
            // m_decalMaterial keeps its previous value and the tinting in ShowDecalModule is
            // skipped if that is null.
            var matInit = m_decalObject.GetComponent<MeshRenderer>();
            if (matInit != null)
            {
                m_decalMaterial = matInit.material;
            }

            base.createChildDecals(weaponTemplate, range);
        }
    }
}
