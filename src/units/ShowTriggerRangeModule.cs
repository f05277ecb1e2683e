/*
 * A decal range display whose radius is the template's ActivateRange, ignoring the weapon, beam
 * range and collider size used by the base range.
 */
using utils;
using world;
using combat;
using settings;
using units;
using UnityEngine;

using Color = UnityEngine.Color;
using Transform = UnityEngine.Transform;
using GameObject = UnityEngine.GameObject;
using Material = UnityEngine.Material;

namespace units
{
    public class ShowTriggerRangeModule : ShowDecalModule
    {
        protected override float getRange(ObjectTemplate objTemplate, WeaponTemplate weaponTemplate)
        {
            return objTemplate.ActivateRange;
        }
    }
}
