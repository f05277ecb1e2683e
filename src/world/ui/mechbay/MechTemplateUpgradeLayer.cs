/*
 * Shows the upgrade popup for a mech template. The constructor keeps the close and upgrade
 * callbacks itself and gives the base a null in their place. getController attaches a
 * MechUpgradeController and passes it the template, the mech and the upgrade callback. setBars
 * fills the stat bars by comparing the current, next and final upgrades. On deinit the close
 * callback runs before the references are dropped and the base is torn down.
 */
using UnityEngine;

using Engine;
using settings;
using utils;
using units;

namespace world.ui.mechbay
{
	public class MechTemplateUpgradeLayer : MechTemplateInfoLayer
	{
		public MechTemplateUpgradeLayer(Mech mech, MechTemplate template, InfoController.onEvent onClosed, MechUpgradeController.OnUpgradeEvent onUpgrade, GameObject target)
			: base(mech, template, null, target)
		{
			m_onClosed = onClosed;
			m_onUpgrade = onUpgrade;
		}

		protected override InfoController getController(GameObject popup)
		{
			MechUpgradeController controller = popup.AddComponent<MechUpgradeController>();
			controller.setLayer(Layer);
			controller.CurrentTemplate = MechTemplate;
			controller.Mech = m_mech;
			controller.OnUpgrade = m_onUpgrade;
			return controller;
		}

		override public void deinit()
		{
			// The close callback runs before the fields are cleared and before base.deinit, so the
			// mech is still held while the caller is told.
			m_onClosed();
			m_onClosed = null;
			m_onUpgrade = null;
			m_mech = null;

			base.deinit();
		}

		protected override void setBars()
		{
			GameObject[] progressBars = 
			{
				UnityUtils.getTransform(Screen, "1 Progress Bar").gameObject,
				UnityUtils.getTransform(Screen, "2 Progress Bar").gameObject,
				UnityUtils.getTransform(Screen, "3 Progress Bar").gameObject,
			};

			// Each bar compares three points on the upgrade chain: the current template, the next
			// step and the last one.
			string finalUpgradeID = UpgradeMatrix.getFinal(MechTemplate.Id);
			string nextUpgradeID = UpgradeMatrix.getNext(MechTemplate.Id);
			MechTemplate finalUpgrade = MechTemplate.Templates[finalUpgradeID];
			MechTemplate nextUpgrade = MechTemplate.Templates[nextUpgradeID];

			NGUIUtils.setLabel(progressBars[0], "Label Header", Localizer.lookup("ui", "mechInfo_health"));
			NGUIUtils.showInfoBars(progressBars[0], MechTemplate.BaseHealth, nextUpgrade.BaseHealth, finalUpgrade.BaseHealth, "ic_Defense", true);

			SpecialAbilityTemplate sat = SpecialAbilityTemplate.getTemplate(MechTemplate.SpecialAbility);
			float damage = 0.0f;
			float damageUpgrade = 0.0f;
			float damageMaxUpgrade = 0.0f;
			// The same header is passed to all three AbilityDamage calls, so the label shows
			// whatever it holds after the final-upgrade call.
			string header = null;

			MechTemplate.AbilityDamage(ref damage, ref header);
			nextUpgrade.AbilityDamage(ref damageUpgrade, ref header);
			finalUpgrade.AbilityDamage(ref damageMaxUpgrade, ref header);

			NGUIUtils.setLabel(progressBars[1], "Label Header", header);
			NGUIUtils.showInfoBars(progressBars[1], damage, damageUpgrade, damageMaxUpgrade, sat.Icon, true);

			progressBars[2].SetActive(false);
		}

		private InfoController.onEvent m_onClosed;
		private MechUpgradeController.OnUpgradeEvent m_onUpgrade;
		private MechTemplate m_template;
	}
}
