/*
 * Adds a second decal object to the range display. Its visibility and tint follow the range decal,
 * and the events that count for this object are widened to include objects linked to it through
 * BeamManager in either direction. Showing activates the decal at full intensity. Hiding with fade
 * set deactivates it at once, before the base starts its timed fade. Update tints the decal
 * material as selected or unselected before running the base update. m_decalObject and
 * m_decalMaterial stay null here and are created by subclasses.
 */
using System;

using utils;
using world;
using settings;
using combat;

using UnityEngine;

using Color = UnityEngine.Color;
using GameObject = UnityEngine.GameObject;
using Material = UnityEngine.Material;
using Math = System.Math;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Time = UnityEngine.Time;
using Transform = UnityEngine.Transform;
using Vector3 = UnityEngine.Vector3;

namespace units
{
    public class ShowDecalModule : ShowRangeModule
    {
        protected GameObject m_decalObject;
        protected Material m_decalMaterial;

        protected override void onShowRanges(int id)
        {
            base.onShowRanges(id);

            // validId is checked again here, so the decal shows for id 0, for this object's id or
            // for a linked object, even when the base did nothing.
            if (validId(id))
            {
                showDecalObject();
            }
        }

        protected override bool validId(int id)
        {
            if (base.validId(id))
            {
                return true;
            }
            else
            {
                return linkedTo(id);
            }
        }

        protected override bool useSelectedColor(int id)
        {
            if (base.useSelectedColor(id))
            {
                return true;
            }
            else
            {
                // This also reports selected when the object currently chosen on the build grid is
                // linked to this one.
                return linkedTo(BuildGrid.Id);
            }
        }

        protected override void onHideRanges(object data)
        {
            var fade = (Boolean)data;
            if (fade)
            {
                hideDecalObject();
            }

            base.onHideRanges(data);
        }

        protected virtual void showDecalObject()
        {
            if (m_decalObject != null)
            {
                m_decalObject.gameObject.SetActive(true);
                // Resets the timer shared with the base so that SetMaterialFade below does not
                // switch the decal straight back off.
                m_timeout = TIMEOUT;
                SetMaterialFade(1);
            }
        }

        protected virtual void hideDecalObject()
        {
            if (m_decalObject != null)
            {
                m_decalObject.gameObject.SetActive(false);
                SetMaterialFade(0);
            }
        }

        public override void Update()
        {
            if (m_decalMaterial != null)
            {
                if (useSelectedColor(gameObject.GetInstanceID()))
                {
                    m_decalMaterial.SetColor("_Color", SELECTED_COLOR);
                }
                else
                {
                    m_decalMaterial.SetColor("_Color", UNSELECTED_COLOR);
                }
            }

            base.Update();
        }

        /// <summary>
        /// Decal intensity runs from 0 to 6, twice the base range's 0 to 3, so a fade of 0.5 gives
        /// 3. The decal is deactivated whenever this runs after the shared timer has gone below
        /// zero.
        /// </summary>
        protected override void SetMaterialFade(float value)
        {
            base.SetMaterialFade(value);

            if (m_decalMaterial != null)
            {
                m_decalMaterial.SetFloat("_Intensity", Mathf.Lerp(0.0f, 6.0f, value));
            }

            if (m_decalObject != null && m_timeout < 0.0f)
            {
                m_decalObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns false for the object's own id or when no BeamManager exists, and checks for a
        /// link in both directions.
        /// </summary>
        private bool linkedTo(int id)
        {
            var instanceID = gameObject.GetInstanceID();

            if (id != instanceID && BeamManager.Instance != null)
            {
                if (BeamManager.Instance.linkExists(id, instanceID))
                {
                    return true;
                }
                if (BeamManager.Instance.linkExists(instanceID, id))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
