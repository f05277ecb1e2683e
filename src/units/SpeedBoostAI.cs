using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;

namespace units
{
	/// <summary>
	/// The speed boost power: while it is active, every player unit inside its radius moves faster
	/// by "SpeedAddition" (added to the unit's base speed, as a speed modifier); a unit that leaves
	/// the radius, or every unit when the boost ends, loses it again.
	/// </summary>
	public class SpeedBoostAI : PowerAI
	{
		private float m_speedAddition;
		private Dictionary<int, ISpeedModifier> m_boosted = new Dictionary<int, ISpeedModifier>();

		public override void setStats(PowerTemplate template)
		{
			base.setStats(template);
			m_speedAddition = SettingsReader.getPossibleFloat(template.SpeedBoost, "SpeedAddition");
		}

		protected override void updatePower(float time)
		{
			List<int> inside = unitsInRadius(true);
			foreach (int id in inside)
			{
				if (m_boosted.ContainsKey(id))
				{
					continue;
				}
				ObjectManager.Store store = ObjectManager.instance.getStore(id);
				if (store == null || store.locomotor == null || store.locomotor.MaxSpeed <= 0f)
				{
					continue;
				}
				// A base speed of 4 with an addition of 2 gives a modifier of 1.5.
				ISpeedModifier modifier = new GlobalSpeedModifier((store.locomotor.MaxSpeed + m_speedAddition) / store.locomotor.MaxSpeed);
				store.unitAi.addSpeedModifier(modifier, true);
				m_boosted[id] = modifier;
			}
			List<int> left = new List<int>();
			foreach (int id in m_boosted.Keys)
			{
				if (!inside.Contains(id))
				{
					left.Add(id);
				}
			}
			foreach (int id in left)
			{
				removeBoost(id);
			}
		}

		private void removeBoost(int id)
		{
			ObjectManager.Store store = ObjectManager.instance.getStore(id);
			if (store != null)
			{
				store.unitAi.addSpeedModifier(m_boosted[id], false);
			}
			m_boosted.Remove(id);
		}

		protected override void expire()
		{
			foreach (int id in new List<int>(m_boosted.Keys))
			{
				removeBoost(id);
			}
			base.expire();
		}

		protected override void OnDestroy()
		{
			if (!m_expired)
			{
				foreach (int id in new List<int>(m_boosted.Keys))
				{
					removeBoost(id);
				}
			}
			base.OnDestroy();
		}
	}
}
