/*
 * Shows, tints and fades a range decal around a placed object in response to the dispatcher's show
 * and hide range events. onShowRanges builds the decal lazily for id 0 or for this object's id,
 * then shows it at full intensity. Update rebuilds the decal when the computed range drifts beyond
 * the tolerance, tints it by build-grid selection, and while fading counts m_timeout down until it
 * hides the decal. m_timeout and the fade and colour hooks are shared with subclasses.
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
    public class ShowRangeModule : MonoBehaviour
    {
        /// <summary>
        /// init runs in the constructor, so WorldDispatcher.instance must already exist whenever
        /// this component is constructed.
        /// </summary>
        public ShowRangeModule()
        {
            init();
            useGUILayout = false;
        }

        /// <summary>
        /// Length of the fade in seconds; the fade value falls from 1 to 0 over this span.
        /// </summary>
        protected const float TIMEOUT = 0.125f;
        private const float RANGE_COMPARISON_TOLERANCE = 0.001f;

        public static bool LINK = false;
        public static Color SELECTED_COLOR = new Color(0.412f, 0.757f, 1.000f);
        public static Color UNSELECTED_COLOR = new Color(0.05f, 0.09f, 0.125f);

        protected Transform m_rangeDecal;
        protected Material m_rangeMaterial;

        protected float m_timeout;
        protected bool m_bFade;
        /// <summary>
        /// -1 means no range has been computed yet. Update compares fresh ranges against this value
        /// within RANGE_COMPARISON_TOLERANCE.
        /// </summary>
        private float m_currentRange = -1;

        protected virtual void OnDestroy()
        {
            if (WorldDispatcher.instance != null)
            {
                WorldDispatcher.instance.OnShowRanges -= onShowRanges;
                WorldDispatcher.instance.OnHideRanges -= onHideRanges;
            }
            disposeRangeDecal();
        }

        protected virtual void init()
        {
            WorldDispatcher.instance.OnShowRanges += onShowRanges;
            WorldDispatcher.instance.OnHideRanges += onHideRanges;
        }

        protected virtual ObjectTemplate getTemplate()
        {
            var data = gameObject.GetComponent<StoredDataModule>();
            return data.getTemplate();
        }

        protected virtual bool validId(int id)
        {
            // An id of 0 addresses every range module.
            return id == 0 || id == gameObject.GetInstanceID();
        }

        protected virtual void onShowRanges(int id)
        {
            if (validId(id))
            {
                // The decal is built only once. Later show events just reactivate it, and cancel
                // any running fade by clearing m_bFade.
                if (m_rangeDecal == null)
                {
                    var objTemplate = getTemplate();
                    WeaponTemplate weaponTemplate = null;
                    if (objTemplate.Weapon != null)
                    {
                        weaponTemplate = WeaponTemplate.Templates[objTemplate.Weapon];
                    }
                    m_currentRange = getRange(objTemplate, weaponTemplate);
                    createChildDecals(weaponTemplate, m_currentRange);
                }

                if (m_rangeDecal != null)
                {
                    m_rangeDecal.gameObject.SetActive(true);
                    SetMaterialFade(1);
                    m_bFade = false;
                }
            }
        }

        protected virtual float getRange(ObjectTemplate objTemplate, WeaponTemplate weaponTemplate)
        {
            var instanceID = gameObject.GetInstanceID();

            float targetRadius = 0f;

            // For an object registered with ObjectManager, a positive beam range is returned as it
            // is. Otherwise half the collider width is added, or 0.5 when there is no collider.
            // For example, MaxRange 10 with an addition of 1 and a collider 2 wide gives 12, and
            // an unregistered object gives 11.
            var entry = Engine.ObjectManager.instance.getEntry(instanceID);
            if (entry != null)
            {
                var beamRange = BeamManager.getRange(instanceID);
                if (beamRange > 0)
                {
                    return beamRange;
                }

                // add half the size of the object we are attached to
                targetRadius = entry.obj.collider != null ? entry.obj.collider.bounds.size.x * 0.5f : 0.5f;
            }

            var anomalyRangeAddition = StructureModifiers.rangeAddition(objTemplate, gameObject.transform.position);

            var maxRange = weaponTemplate != null ? weaponTemplate.MaxRange : 0f;
            return maxRange + anomalyRangeAddition + targetRadius;
        }

        protected virtual void createChildDecals(WeaponTemplate weaponTemplate, float range)
        {
            GameObject obj;
            if (weaponTemplate != null && weaponTemplate.RangeDecal != null)
            {
                GameObject tmplt = TemplateCache.getTemplate(weaponTemplate.RangeDecal);
                obj = (GameObject)Object.Instantiate(tmplt, transform.position + new Vector3(0, 0.05f, 0), transform.rotation);
                obj.transform.parent = gameObject.transform;
                obj.tag = "fx";

                // The template's depth sets the scale. A depth of 4 with range 12 gives a factor
                // of 3, so z is tripled, and x is tripled too only when Angle is non-zero.
                float tempSize = tmplt.renderer.bounds.size.z;
                float deltaSize = range / tempSize;
                if (deltaSize != 1)
                {
                    Vector3 currentScale = obj.transform.localScale;
                    if (weaponTemplate.Angle != 0)
                    {
                        currentScale.x *= deltaSize;
                    }
                    currentScale.z *= deltaSize;
                    obj.transform.localScale = currentScale;
                }
            }
            else
            {
                // Without a weapon decal template, a plain circle of the given range is created
                // instead.
                obj = UnityUtils.createCircle(transform, range);
            }
            m_rangeDecal = obj.transform;

            var matInit = obj.GetComponent<MeshRenderer>();
            if (matInit != null)
            {
                m_rangeMaterial = matInit.material;
            }

            // Update is called directly so the colour is applied on the frame the decal is
            // created.
            m_timeout = TIMEOUT;
            Update();
        }

        public virtual void Update()
        {
            // Only objects with a weapon are rechecked. A changed range destroys the decal and
            // rebuilds it through onShowRanges with this object's id, which always passes validId.
            if (m_rangeDecal != null && m_rangeDecal.gameObject.activeSelf)
            {
                var objTemplate = getTemplate();
                if (objTemplate.Weapon != null)
                {
                    var weaponTemplate = WeaponTemplate.Templates[objTemplate.Weapon];
                    var range = getRange(objTemplate, weaponTemplate);
                    if (Math.Abs(range - m_currentRange) > RANGE_COMPARISON_TOLERANCE)
                    {
						disposeRangeDecal();
                        onShowRanges(gameObject.GetInstanceID());
                    }
                }
            }

            if (m_rangeDecal != null)
            {
                setColor(useSelectedColor(gameObject.GetInstanceID()) ? SELECTED_COLOR : UNSELECTED_COLOR);
            }
			
			// With 0.05 s left, the fade is 0.4, giving an intensity of 1.2. Once the timer drops
			// below zero the decal is deactivated, not destroyed.
			if (m_bFade) {
				m_timeout -= Time.deltaTime;
				if (m_timeout < 0) {
					m_rangeDecal.gameObject.SetActive(false);
					m_bFade = false;
				}
				else {
					SetMaterialFade(m_timeout / TIMEOUT);
				}
			}
        }

        protected virtual void setColor(Color col)
        {
            // This expects the decal to have had a MeshRenderer, since the material is used
            // without a null check.
            m_rangeMaterial.SetColor("_Color", col);
        }

        protected virtual bool useSelectedColor(int id)
        {
            return id == BuildGrid.Id;
        }

        protected virtual void SetMaterialFade(float value)
        {
            if (m_rangeMaterial != null)
            {
                m_rangeMaterial.SetFloat("_Intensity", Mathf.Lerp(0.0f, 3.0f, value));
            }
        }

        protected virtual void onHideRanges(object data)
        {
            // data must be a boxed bool. A value of false leaves the decal as it is here.
            var fade = (Boolean)data;

            if (fade)
            {
                if (m_rangeDecal != null)
                {
                    {
                        m_bFade = true;
                        m_timeout = TIMEOUT;
                    }
                }
            }
        }

        private void disposeRangeDecal()
        {
            if (m_rangeDecal != null)
            {
                Object.Destroy(m_rangeDecal.gameObject);
                m_rangeDecal = null;
            }
        }
    }
}
