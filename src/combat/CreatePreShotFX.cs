using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// The flash a weapon shows before it fires, on the barrel it fires from next.
	/// </summary>
	public class CreatePreShotFX : CombatEvent
	{
		private string m_fx;
		private Weapon m_weapon;

		public CreatePreShotFX(string fx, Weapon weapon) : base(0)
		{
			m_fx = fx;
			m_weapon = weapon;
		}

		public override void execute()
		{
			Transform bone = m_weapon.currentFiringBone();
			GameObject template = TemplateCache.getTemplate(m_fx);
			if (bone == null || template == null)
			{
				return;
			}
			GameObject fx = (GameObject)Object.Instantiate(template, bone.position, bone.rotation);
			fx.transform.parent = bone;
			if (m_weapon.Template.LUTIndex != 0)
			{
				UnityUtils.SetLUT(fx, m_weapon.Template.LUTIndex);
			}
		}
	}
}
