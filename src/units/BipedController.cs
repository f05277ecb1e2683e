using UnityEngine;

namespace units
{
	/// <summary>
	/// Turns the upper body (turret) of a walking mech. The AI's states talk to it through the
	/// static events, by unit id: OnBipedState(Active) while an attack state aims the turret
	/// itself, OnBipedLook for a point to look at (an ability's target), OnBipedMove for the point
	/// the mech walks to. Each frame (update, on the main thread) a turret that is not aimed by
	/// an attack turns, at the unit's rotate speed, to the look point, else to where the mech
	/// walks, else back to the front of its body.
	/// </summary>
	public class BipedController
	{
		public enum EState
		{
			Active
		}

		public delegate void onBipedState(int id, EState state, bool value);
		public delegate void onBipedPosition(int id, Vector3 position);

		public static onBipedState OnBipedState;
		public static onBipedPosition OnBipedLook;
		public static onBipedPosition OnBipedMove;

		/// <summary>
		/// A look or move point is followed this long after it was last given, in seconds.
		/// </summary>
		private const float LOOK_TIMEOUT = 0.5f;
		private const float MOVE_TIMEOUT = 0.25f;

		private int m_id;
		private float m_rotateSpeed;
		private Transform m_root;
		private Transform m_turret;
		private bool m_active;
		private bool m_dead;
		private Vector3 m_lookTarget;
		private float m_lookTimeout;
		private Vector3 m_moveTarget;
		private float m_moveTimeout;

		public BipedController(int id, float rotateSpeed, Transform root, Transform turret)
		{
			m_id = id;
			m_rotateSpeed = rotateSpeed;
			m_root = root;
			m_turret = turret;
			OnBipedState += onState;
			OnBipedLook += onLook;
			OnBipedMove += onMove;
		}

		private void onState(int id, EState state, bool value)
		{
			if (id == m_id && state == EState.Active)
			{
				m_active = value;
			}
		}

		private void onLook(int id, Vector3 position)
		{
			if (id == m_id)
			{
				m_lookTarget = position;
				m_lookTimeout = LOOK_TIMEOUT;
			}
		}

		private void onMove(int id, Vector3 position)
		{
			if (id == m_id)
			{
				m_moveTarget = position;
				m_moveTimeout = MOVE_TIMEOUT;
			}
		}

		public void update(float time)
		{
			m_lookTimeout -= time;
			m_moveTimeout -= time;
			if (m_dead || m_active || m_turret == null)
			{
				return;
			}
			Vector3 target;
			if (m_lookTimeout > 0f)
			{
				target = m_lookTarget;
			}
			else if (m_moveTimeout > 0f)
			{
				target = m_moveTarget;
			}
			else
			{
				Transform body = m_root != null ? m_root.root : m_turret.root;
				target = m_turret.position + body.forward;
			}
			turnTowards(target, m_rotateSpeed * time);
		}

		private void turnTowards(Vector3 target, float maxDegrees)
		{
			Vector3 forward = m_turret.forward;
			forward.y = 0f;
			Vector3 dir = target - m_turret.position;
			dir.y = 0f;
			if (forward.sqrMagnitude < 0.0001f || dir.sqrMagnitude < 0.0001f)
			{
				return;
			}
			forward.Normalize();
			dir.Normalize();
			float angle = Mathf.Atan2(Vector3.Cross(forward, dir).y, Vector3.Dot(forward, dir)) * Mathf.Rad2Deg;
			angle = Mathf.Clamp(angle, -maxDegrees, maxDegrees);
			m_turret.rotation = Quaternion.AngleAxis(angle, Vector3.up) * m_turret.rotation;
		}

		/// <summary>
		/// A dead mech's turret stays where it is.
		/// </summary>
		public void die()
		{
			m_dead = true;
		}

		public void dispose()
		{
			OnBipedState -= onState;
			OnBipedLook -= onLook;
			OnBipedMove -= onMove;
			m_root = null;
			m_turret = null;
		}
	}
}
