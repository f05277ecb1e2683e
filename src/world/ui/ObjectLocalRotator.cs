using System.Collections.Generic;
using UnityEngine;

namespace world.ui
{
	/// <summary>
	/// Turns the display objects of a window about their local up axis, one step each frame that
	/// update is called. By default each object swings back and forth about the rotation it had
	/// when first seen; with SIMPLE_ROTATE set it spins round at a steady speed.
	/// </summary>
	public class ObjectLocalRotator
	{
		// Degrees per second of the steady spin.
		private const float SPIN_SPEED = 20f;
		// Largest swing either side, in degrees, and seconds for one full swing.
		private const float SWING_ANGLE = 30f;
		private const float SWING_PERIOD = 8f;

		public bool SIMPLE_ROTATE = false;

		private float m_time;
		private Dictionary<GameObject, Quaternion> m_startRotations = new Dictionary<GameObject, Quaternion>();

		public void update(List<GameObject> objects)
		{
			if (objects == null)
			{
				return;
			}
			float dt = Time.deltaTime;
			m_time += dt;
			foreach (GameObject obj in objects)
			{
				if (obj == null)
				{
					continue;
				}
				Transform t = obj.transform;
				if (SIMPLE_ROTATE)
				{
					t.localRotation = t.localRotation * Quaternion.Euler(0f, SPIN_SPEED * dt, 0f);
				}
				else
				{
					Quaternion start;
					if (!m_startRotations.TryGetValue(obj, out start))
					{
						start = t.localRotation;
						m_startRotations[obj] = start;
					}
					float angle = SWING_ANGLE * Mathf.Sin(m_time * 2f * Mathf.PI / SWING_PERIOD);
					t.localRotation = start * Quaternion.Euler(0f, angle, 0f);
				}
			}
		}
	}
}
