using UnityEngine;

namespace combat
{
	/// <summary>
	/// Moves the unit to a position and turns it to face along its move from the previous one
	/// (a dash steps the unit along its line this way). No move leaves the facing as it was.
	/// </summary>
	public class MoveToAndRotate : CombatEvent
	{
		private Vector3 m_position;
		private Vector3 m_previous;

		public MoveToAndRotate(int owner, Vector3 position, Vector3 previous) : base(owner)
		{
			m_position = position;
			m_previous = previous;
		}

		public override void execute()
		{
			GameObject obj = getObject(m_owner);
			if (obj == null)
			{
				return;
			}
			obj.transform.position = m_position;
			Vector3 direction = m_position - m_previous;
			direction.y = 0f;
			if (direction.sqrMagnitude > 0f)
			{
				obj.transform.rotation = Quaternion.LookRotation(direction);
			}
		}
	}
}
