using System.Collections.Generic;
using UnityEngine;
using Engine;
using settings;

namespace units
{
	/// <summary>
	/// Base of the support powers dropped on the battlefield (magnetic rift, speed boost, disable).
	/// setStats takes the power's template: its radius and how long it stays active. While active,
	/// updatePower runs every frame; when the time is up the power expires and its object is
	/// removed.
	/// </summary>
	public class PowerAI : MonoBehaviour
	{
		protected PowerTemplate m_template;
		protected float m_radius;
		protected float m_timeout;
		protected bool m_expired;

		public PowerAI()
		{
		}

		public virtual void setStats(PowerTemplate template)
		{
			m_template = template;
			m_radius = template.Radius();
			m_timeout = template.ActiveTime;
			m_expired = false;
		}

		protected virtual void Start()
		{
			useGUILayout = false;
		}

		protected virtual void Update()
		{
			if (m_expired || m_template == null)
			{
				return;
			}
			float time = Time.deltaTime;
			updatePower(time);
			m_timeout -= time;
			if (m_timeout <= 0f)
			{
				m_expired = true;
				expire();
			}
		}

		/// <summary>
		/// One frame of the power's effect while it is active.
		/// </summary>
		protected virtual void updatePower(float time)
		{
		}

		/// <summary>
		/// The active time is over: the object goes after the given delay, so an end effect can
		/// play.
		/// </summary>
		protected virtual void expire()
		{
			GameObject.Destroy(gameObject, ExpireDelay);
		}

		protected virtual float ExpireDelay
		{
			get { return 0f; }
		}

		/// <summary>
		/// The ids of the player units (or enemy units) within the power's radius.
		/// </summary>
		protected List<int> unitsInRadius(bool playerUnits)
		{
			return ObjectManager.instance.getObjectsInCircle(gameObject.transform.position, m_radius, playerUnits);
		}

		protected virtual void OnDestroy()
		{
			m_template = null;
		}
	}
}
