using UnityEngine;
using Engine;

namespace world.tutorial
{
	/// <summary>
	/// Pans the home base's camera to a structure, then gives way: to the layer below it, or,
	/// built with a next layer (null for a new idle layer), to that layer. Input waits while the
	/// camera moves.
	/// </summary>
	public class TutorialPanToStructure : Layer
	{
		/// <summary>
		/// Seconds that a pan takes.
		/// </summary>
		public const float PAN_TIME = 1.0f;

		private GameObject m_target;
		private Layer m_next;
		private bool m_addNext;
		private bool m_instant;

		private Vector3 m_from;
		private Vector3 m_to;
		private float m_time;

		public TutorialPanToStructure(GameObject target)
		{
			m_target = target;
		}

		/// <summary>
		/// With instant the camera is put over the structure at once.
		/// </summary>
		public TutorialPanToStructure(GameObject target, Layer next, bool instant)
		{
			m_target = target;
			m_next = next;
			m_addNext = true;
			m_instant = instant;
		}

		public override void init()
		{
			base.init();

			m_from = WorldCamera.instance.Position;
			m_to = m_from;
			if (m_target != null)
			{
				Vector3 structure = m_target.transform.position;
				m_to.x = structure.x;
				m_to.z = structure.z;
			}
			m_time = m_instant ? PAN_TIME : 0f;
			WorldCamera.instance.stop();
		}

		public override void update(float time)
		{
			base.update(time);

			m_time = Mathf.Min(m_time + time, PAN_TIME);
			float t = Mathf.SmoothStep(0f, 1f, m_time / PAN_TIME);
			WorldCamera.instance.setPosition(Vector3.Lerp(m_from, m_to, t));

			if (m_time >= PAN_TIME)
			{
				LayerManager.Current.removeLayer(this);
				if (m_addNext)
				{
					LayerManager.Current.addLayer(m_next != null ? m_next : new combat.Idle());
				}
			}
		}
	}
}
