using UnityEngine;
using combat;

namespace units
{
	/// <summary>
	/// The body of an opponent's structure that fights back (it has a weapon or sends waves). In
	/// a tutorial battle it answers the battle's defense check: while it still stands, the
	/// defenses are not all destroyed, and the check's countdown is given the health it has left.
	/// </summary>
	public class DefenseBodyModule : BodyModule
	{
		private string m_templateId;
		private bool m_tutorialCombat;
		private bool m_listening;

		public void setTemplateId(string templateId, bool tutorialCombat)
		{
			m_templateId = templateId;
			m_tutorialCombat = tutorialCombat;
		}

		public string TemplateId
		{
			get { return m_templateId; }
		}

		override protected void Start()
		{
			base.Start();
			if (m_tutorialCombat)
			{
				CombatDispatcher.instance.OnDefenseStructure += onDefenseStructure;
				m_listening = true;
			}
		}

		override protected void OnDestroy()
		{
			if (m_listening)
			{
				CombatDispatcher.instance.OnDefenseStructure -= onDefenseStructure;
				m_listening = false;
			}
			base.OnDestroy();
		}

		/// <summary>
		/// Leaves the countdown at 0 only when every defense has lost all its health.
		/// </summary>
		private void onDefenseStructure(int id, ref float countdown)
		{
			float health = BaseHealth - Damage;
			if (health > countdown)
			{
				countdown = health;
			}
		}
	}
}
