using UnityEngine;

namespace combat
{
	/// <summary>
	/// Puts the unit at a position at once (a blink moves it away and back this way).
	/// </summary>
	public class SetPosition : CombatEvent
	{
		private Vector3 m_position;

		public SetPosition(int owner, Vector3 position) : base(owner)
		{
			m_position = position;
		}

		public override void execute()
		{
			GameObject obj = getObject(m_owner);
			if (obj != null)
			{
				obj.transform.position = m_position;
			}
		}
	}
}
