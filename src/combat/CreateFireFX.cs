using UnityEngine;
using utils;

namespace combat
{
	/// <summary>
	/// The flash of a weapon that shows its fire as an effect (its template's FireFX, an artillery
	/// piece) on the barrel it fires from.
	/// </summary>
	public class CreateFireFX : CombatEvent
	{
		public CreateFireFX(int owner) : base(owner)
		{
		}

		public override void execute()
		{
			Engine.ObjectManager.Entry entry = Engine.ObjectManager.instance.getEntry(m_owner);
			if (entry == null || entry.obj == null || entry.unitAi == null || entry.unitAi.Weapon == null)
			{
				return;
			}
			Weapon weapon = entry.unitAi.Weapon;
			Transform bone = weapon.currentFiringBone();
			if (bone == null || weapon.Template.FireFX == null)
			{
				return;
			}
			GameObject template = TemplateCache.getTemplate(weapon.Template.FireFX);
			if (template == null)
			{
				return;
			}
			GameObject fx = (GameObject)Object.Instantiate(template, bone.position, bone.rotation);
			if (weapon.Template.LUTIndex != 0)
			{
				UnityUtils.SetLUT(fx, weapon.Template.LUTIndex);
			}
		}
	}
}
