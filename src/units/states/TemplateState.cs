/*
 * Base for states configured from a state-machine template. initState stores the state template
 * and the object template, and the success and failure names are read from the state template
 * rather than from constructor arguments. Two static helpers play the upgrade sound and the
 * upgrade visual effect.
 */
using UnityEngine;
using Engine;
using settings;
using Engine.audio;
using world;
using utils;
using units.states.structure;

namespace units.states
{
	public class TemplateState : State
	{
		protected StateMachineTemplate.StateTemplate m_template;
		protected ObjectTemplate m_objectTemplate;
		
		public TemplateState(string success, string failure) : base(success, failure) {
		}
		
		public TemplateState() : base(null, null) {
		}
		
		public virtual void initState(Statemachine statemachine, StateMachineTemplate.StateTemplate template, settings.ObjectTemplate objectTemplate, ProgressBar bar, bool init) {
			m_template = template;
			m_objectTemplate = objectTemplate;
		}
		
		/// <summary>
		/// Overrides the names given to the base constructor, so the template's names are the ones
		/// used.
		/// </summary>
		public override string Success {
			get { return m_template.Success; }
		}
		
		public override string Failure {
			get { return m_template.Failure; }
		}
		
		public static void playUpgradeSFX() {
			AudioManager.Instance.queue("upgradeStructure", 0);
		}
		
		public static void playUpgradeFX(ObjectTemplate template, GameObject owner) {
			if (owner != null) {
				GameObject fxTemplate = TemplateCache.getTemplate(template.getUpgradeFX());
				GameObject fx = (GameObject)GameObject.Instantiate(fxTemplate, owner.transform.position, Quaternion.identity);
				// The effect instance is destroyed 2.5 seconds after it is spawned.
				GameObject.Destroy(fx, 2.5f);
				foreach (Transform t in fx.transform) {
					// foreach over a Transform visits only direct children, so only those tagged
					// "lut" get the template's LUT index.
					if (t.tag == "lut") {
						t.renderer.material.SetInt("_LUTIndex", template.LUTIndex);
					}
				}
			}
		}
	}
}
