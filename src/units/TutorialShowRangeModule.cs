/*
 * A range display for tutorials, driven by setActive rather than dispatcher events. init is
 * emptied so nothing subscribes, and the template comes from TemplateId instead of stored data.
 */
using System;

using settings;
using world;
using combat;

using UnityEngine;

using Time = UnityEngine.Time;
using Math = System.Math;
using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;
using Material = UnityEngine.Material;
using Transform = UnityEngine.Transform;
using Vector3 = UnityEngine.Vector3;

namespace units
{
    public class TutorialShowRangeModule : ShowRangeModule
    {
        public string TemplateId;

        protected override void init()
        {
            // do nothing
        }

        public void setActive(bool enable)
        {
            if (enable)
            {
                onShowRanges(gameObject.GetInstanceID());
                var objTemplate = getTemplate();
                // Enabling needs the template to name a weapon. The weapon template and this
                // object are then handed to BuildGrid, and disabling fades the range and clears
                // that data.
                BuildGrid.SetTutorialData(WeaponTemplate.Templates[objTemplate.Weapon], gameObject);
            }
            else
            {
                onHideRanges(true);
                BuildGrid.SetTutorialData(null, null);
            }
        }

        protected override ObjectTemplate getTemplate()
        {
            return ObjectTemplate.Templates[TemplateId];
        }
    }
}
