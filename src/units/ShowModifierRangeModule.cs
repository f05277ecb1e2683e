using utils;
using combat;
using settings;
using world;
using units;

using UnityEngine;

namespace units
{
    /// <summary>
    /// The ring is sized by StructureModifiers alone, ignoring weapon and beam range.
    /// </summary>
    public class ShowModifierRangeModule : ShowRangeModule
    {
        protected override float getRange(ObjectTemplate objTemplate, WeaponTemplate weaponTemplate)
        {
            // base range for placed objects doesn't account for move bonus
            return StructureModifiers.getRange(objTemplate);
        }
    }
}
