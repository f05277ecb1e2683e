using UnityEngine;

namespace combat
{
	/// <summary>
	/// Removes an object that an effect or ability made (a marker, a fire effect).
	/// </summary>
	public class DestroyObject : CombatEvent
	{
		private GameObject m_object;

		public DestroyObject(GameObject obj) : base(0)
		{
			m_object = obj;
		}

		public override void execute()
		{
			if (m_object != null)
			{
				Object.Destroy(m_object);
				m_object = null;
			}
		}
	}
}
