using System.Collections.Generic;
using UnityEngine;

namespace combat.replay
{
	/// <summary>
	/// Recorded when the camera of a live battle has moved: where it looks. Played back, the
	/// replay's camera glides there (CombatDispatcher.OnCameraMoved).
	/// </summary>
	public class CameraMove : combat.Event
	{
		private Vector3 m_position;

		public CameraMove(Vector3 position)
		{
			m_position = position;
		}

		public override void execute()
		{
			if (CombatDispatcher.instance.OnCameraMoved != null)
			{
				CombatDispatcher.instance.OnCameraMoved(m_position);
			}
		}

		public override List<object> save()
		{
			return new List<object> { "camera", m_position.x, m_position.y, m_position.z };
		}
	}
}
