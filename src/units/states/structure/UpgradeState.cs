/*
 * Build state used to upgrade an existing structure. While active it answers the dispatcher's
 * upgrading query with true for its own owner. Its fx hook puts up scaffolding sized from the
 * template and later packs it up again. Leaving through a normal state transition fires the
 * upgraded and template-upgraded events and plays the upgrade effects. Both enter and that exit
 * notify the world of a change.
 */
using UnityEngine;
using Engine;
using settings;
using world;
using utils;

namespace units.states.structure
{
	public class UpgradeState : BuildState
	{
		private GameObject m_base;
		
		public UpgradeState()
		{
		}
		
		public override State.EResult enter(object data) {
			StateDispatcher.instance.OnUpgrading += onUpgrading;
			WorldDispatcher.worldUpdated();
			return base.enter(data);
		}
		
		public override State.EResult update(float time) {
			return base.update(time);
		}
		
		public override void exit(Statemachine.EExitState exitState) {
			StateDispatcher.instance.OnUpgrading -= onUpgrading;
			// Only an EFromState exit is treated as a finished upgrade; other exit kinds just
			// unregister and pass on to the base.
			if (exitState == Statemachine.EExitState.EFromState) {
				if (StateDispatcher.instance.OnUpgraded != null) {
					StateDispatcher.instance.OnUpgraded(Owner.GetInstanceID(), null);
				}
				if (StateDispatcher.instance.OnTemplateUpgraded != null) {
					ObjectManager.Entry entry = ObjectManager.instance.getEntry(Owner.GetInstanceID());
					// The template event and the effects are skipped unless the inherited
					// m_updates is above 2, though OnUpgraded has already fired.
					if (entry != null && m_updates > 2) {
						StoredDataModule storedData = entry.obj.GetComponent<StoredDataModule>();
						ObjectTemplate template = ObjectTemplate.Templates[storedData.Template];
						StateDispatcher.instance.OnTemplateUpgraded(template);
						// m_base is the scaffolding made in fx; playUpgradeFX does nothing when it
						// is null.
						TemplateState.playUpgradeFX(template, m_base);
						TemplateState.playUpgradeSFX();
					}
				}
				WorldDispatcher.worldUpdated();
			}
			// base.exit runs last, after the handler is removed and the events are raised.
			base.exit(exitState);
		}
		
		public override void click() {
			ContextMenuController.Create(Owner, m_objectTemplate, typeof(UpgradeContextMenu));
		}
		
		protected override int CostPerSecond(int seconds) {
			return Settings.upgradeBribeCost(seconds);
		}
		
		protected override void fx(bool start) {
			if (start) {
				UnityUtils.stopAnimation(Owner);
				StoredDataModule storedData = Owner.GetComponent<StoredDataModule>();
				ObjectTemplate template = storedData.getTemplate();
				// Animation is stopped before scaffolding is created around the structure at its
				// template size.
				m_base = UnitFactory.CreateScaffolding(Owner, template.Size, true);
			}
			else if (m_base != null) {
				m_base.SendMessage("PackUp");
				// Cleared after packing up, so a second stop call does nothing.
				m_base = null;
			}
		}
		
		private void onUpgrading(int id, ref object data) {
			if (id == Owner.GetInstanceID()) {
				data = true;
			}
		}
		
		/// <summary>
		/// The empty override means the inherited building handler's work is not done while
		/// upgrading.
		/// </summary>
		protected override void onBuilding(int id, ref object data) {
		}
	}
}
