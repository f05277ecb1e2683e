using System.Collections.Generic;
using Engine;

namespace units
{
	/// <summary>
	/// The disable power: while it is active every enemy unit within its radius is out of action
	/// (its unit AI's setDisabled); when it expires they all come back.
	/// </summary>
	public class DisableAI : PowerAI
	{
		private List<int> m_disabled = new List<int>();

		protected override void updatePower(float time)
		{
			foreach (int id in unitsInRadius(false))
			{
				if (m_disabled.Contains(id))
				{
					continue;
				}
				ObjectManager.Store store = ObjectManager.instance.getStore(id);
				if (store != null && store.unitAi != null)
				{
					store.unitAi.setDisabled(true);
					m_disabled.Add(id);
				}
			}
		}

		protected override void expire()
		{
			restore();
			base.expire();
		}

		protected override void OnDestroy()
		{
			restore();
			base.OnDestroy();
		}

		private void restore()
		{
			foreach (int id in m_disabled)
			{
				ObjectManager.Store store = ObjectManager.instance.getStore(id);
				if (store != null && store.unitAi != null)
				{
					store.unitAi.setDisabled(false);
				}
			}
			m_disabled.Clear();
		}
	}
}
