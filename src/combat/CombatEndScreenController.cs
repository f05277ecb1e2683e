using UnityEngine;

namespace combat
{
	/// <summary>
	/// The screen shown as a battle ends: victory or defeat, the defender's name, and the share of
	/// the base destroyed, which counts up to its value over COUNT_TIME. Skip shows it at once.
	/// </summary>
	public class CombatEndScreenController : MonoBehaviour
	{
		private const float COUNT_TIME = 1.5f;

		private float m_damagePercent;
		private float m_shown;

		public void Initialize(string targetName, float damagePercent, bool win)
		{
			m_damagePercent = damagePercent;
			m_shown = 0f;
			label("Label Title").text = Localizer.lookup("ui", win ? "combatCompleteVictory" : "combatCompleteDefeat", null);
			label("Label Name").text = targetName;
			showDamage();
		}

		public void Skip()
		{
			m_shown = m_damagePercent;
			showDamage();
		}

		private void Update()
		{
			if (m_shown < m_damagePercent)
			{
				m_shown = Mathf.Min(m_damagePercent, m_shown + m_damagePercent * Time.deltaTime / COUNT_TIME);
				showDamage();
			}
		}

		private void showDamage()
		{
			label("Label Damage").text = Mathf.RoundToInt(m_shown) + "%";
		}

		private UILabel label(string name)
		{
			return transform.Find(name).GetComponent<UILabel>();
		}
	}
}
