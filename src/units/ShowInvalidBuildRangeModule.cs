/*
 * Shows a red circle with the template's extra cell radius while invalid builds are highlighted.
 * init subscribes to the dispatcher's show and hide events for invalid builds, and OnDestroy
 * unsubscribes. The circle is created once and reused after that, and the base weapon range decal
 * is built only for a non-zero range. Hiding always deactivates the circle at once, then hands
 * over to the base hide.
 */
using settings;
using world;
using combat;
using UnityEngine;

using UnityUtils = utils.UnityUtils;
using GameUtils = utils.GameUtils;

namespace units
{
    public class ShowInvalidBuildRangeModule : ShowDecalModule
    {
        protected override void init()
        {
            base.init();
            WorldDispatcher.instance.OnShowInvalidBuilds += onShowInvalidBuilds;
            WorldDispatcher.instance.OnHideInvalidBuilds += onHideInvalidBuilds;
        }

        protected override void OnDestroy()
        {
            if (WorldDispatcher.instance != null)
            {
			    WorldDispatcher.instance.OnShowInvalidBuilds -= onShowInvalidBuilds;
			    WorldDispatcher.instance.OnHideInvalidBuilds -= onHideInvalidBuilds;
			}
            base.OnDestroy();
        }

        protected override void createChildDecals(WeaponTemplate weaponTemplate, float range)
        {
            if (m_decalObject == null)
            {
                m_decalObject = GameUtils.CreateCircle(gameObject.transform, getTemplate().AdditionalCellRadius, 0.3f, 0, 1, 128,
                    "UI/3D/Materials/GenericHintFixedHeight");
                UnityUtils.setColor(m_decalObject, BaseObjectMove.INVALID_COLOR);
            }

            if (range != 0)
            {
                base.createChildDecals(weaponTemplate, range);
            }
        }

        protected override void onHideRanges(object data)
        {
            hideDecalObject();
            base.onHideRanges(data);
        }

        private void onShowInvalidBuilds(int id)
        {
            var objTemplate = getTemplate();
            // For a specific id on a template that allows walls, no circle is made here, so
            // showDecalObject shows nothing unless an earlier call created one.
            if (id == 0 || !objTemplate.AdditionalCellAllowWalls)
            {
                // Passing range 0 builds only the circle and skips the base weapon decal.
                createChildDecals(null, 0);
            }
            showDecalObject();
        }

        private void onHideInvalidBuilds(object data)
        {
            onHideRanges(true);
        }
    }
}
