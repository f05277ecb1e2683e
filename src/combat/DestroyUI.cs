using UnityEngine;

namespace combat
{
	/// <summary>
	/// Removes the targeting marker of an ability's target from the HUD.
	/// </summary>
	public class DestroyUI : CombatEvent
	{
		private GameObject m_ui;

		public DestroyUI(GameObject ui) : base(0)
		{
			m_ui = ui;
		}

		public override void execute()
		{
			if (m_ui != null)
			{
				Object.Destroy(m_ui);
				m_ui = null;
			}
		}
	}
}
