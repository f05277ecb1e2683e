using System.Collections.Generic;
using UnityEngine;
using Engine;
using combat;
using settings;

namespace units
{
	/// <summary>
	/// The magnetic rift power: for its active time it damages every enemy unit and structure in
	/// its radius, "Damage" points per second, dealt in ticks. Its vortex effect is sized to the
	/// radius and fades out when the rift ends.
	/// </summary>
	public class MagneticRiftAI : PowerAI
	{
		/// <summary>
		/// Damage is dealt every TICK seconds, TICK times the damage per second each time.
		/// </summary>
		private const float TICK = 0.5f;
		/// <summary>
		/// Time the vortex takes to fade when the rift ends (MagneticRiftFXBehaviour's fade).
		/// </summary>
		private const float FADE_TIME = 1.0f;

		private float m_damage;
		private float m_tickTimeout;

		public override void setStats(PowerTemplate template)
		{
			base.setStats(template);
			m_damage = SettingsReader.getPossibleFloat(template.MagneticRift, "Damage");
			m_tickTimeout = TICK;
			// The vortex effect (MagneticRiftFXBehaviour on the prefab) is sized to the radius.
			gameObject.BroadcastMessage("Initialize", m_radius, SendMessageOptions.DontRequireReceiver);
		}

		protected override void updatePower(float time)
		{
			m_tickTimeout -= time;
			if (m_tickTimeout <= 0f)
			{
				m_tickTimeout += TICK;
				int source = gameObject.GetInstanceID();
				foreach (int id in unitsInRadius(false))
				{
					if (ObjectManager.instance.getStore(id) != null)
					{
						CombatInstance.EventQueue.addEvent(new DoDamage(source, id, m_damage * TICK));
					}
				}
			}
		}

		protected override void expire()
		{
			gameObject.BroadcastMessage("OnKilled", SendMessageOptions.DontRequireReceiver);
			base.expire();
		}

		protected override float ExpireDelay
		{
			get { return FADE_TIME; }
		}
	}
}
