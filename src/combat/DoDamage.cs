using UnityEngine;
using Engine;
using settings;

namespace combat
{
	/// <summary>
	/// Damages a unit: its body gets BodyModule.DAMAGE with the amount, the source and the share
	/// meant for shields. A crit template (Crit) rolls a multiplier on the target first and shows
	/// the crit when it hits. With a source name the target logs the damage under it.
	/// </summary>
	public class DoDamage : CombatEvent
	{
		private int m_target;
		private float m_damage;
		private string m_sourceName;

		public string Crit;
		public float Shieldamount;

		public DoDamage(int source, int target, float damage) : this(source, target, damage, null)
		{
		}

		public DoDamage(int source, int target, float damage, string sourceName) : base(source)
		{
			m_target = target;
			m_damage = damage;
			m_sourceName = sourceName;
		}

		public int Target
		{
			get { return m_target; }
		}

		public override void execute()
		{
			GameObject obj = getObject(m_target);
			if (obj == null)
			{
				return;
			}
			ObjectManager.Store store = ObjectManager.instance.getStore(m_target);
			float amount = m_damage;
			if (!string.IsNullOrEmpty(Crit) && store != null && store.unitAi != null)
			{
				float mod = CritTemplate.calcDamageMultiplier(Crit, store.unitAi.Template.Id);
				if (mod != 1f)
				{
					amount *= mod;
					CritTemplate.doFX(m_owner, m_target);
				}
			}
			BodyModule.DamageInfo info = new BodyModule.DamageInfo(amount, m_owner, Shieldamount);
			obj.SendMessage(BodyModule.DAMAGE, info, SendMessageOptions.DontRequireReceiver);
			if (m_sourceName != null && store != null && store.unitAi != null)
			{
				store.unitAi.logDamage(amount, m_owner, m_sourceName);
			}
		}
	}
}
