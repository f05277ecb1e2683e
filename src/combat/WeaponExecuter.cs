/*
 * Schedules delayed area damage: fireAtPosition queues a weapon, position and delay, and update
 * counts each delay down and applies the weapon's radius damage when it expires.
 */
using System.Collections.Generic;

using UnityEngine;

namespace combat
{
	public class WeaponExecuter
	{
		List<Target> m_targets;
		List<Target> m_toRemove;
		
		public WeaponExecuter ()
		{
			m_targets = new List<Target>();
			m_toRemove = new List<Target>();
		}
		
		public void dispose()
		{
			m_targets.Clear();
			m_targets = null;
			m_toRemove = null;
		}
		
		public void fireAtPosition(Weapon weapon, Vector3 position, bool playerTargets, float timeout)
		{
			var target = new Target();
			target.Weapon = weapon;
			target.Position = position;
			target.PlayerTargets = playerTargets;
			target.Timeout = timeout;
			
			m_targets.Add(target);
		}

		
		public void update(float time)
		{
			foreach (var target in m_targets)
			{
				target.Timeout -= time;
				// A delay of 0.3 with 0.2-second updates fires on the second update; a zero or
				// negative delay fires on the next one.
				if (target.Timeout <= 0) {
					target.execute();
					m_toRemove.Add(target);
				}
			}
			
			// Removal waits until after the loop because changing a List during foreach throws.
			if (m_toRemove.Count > 0) {
				foreach (var target in m_toRemove) {
					m_targets.Remove(target);
				}
				m_toRemove.Clear();
			}
		}
		
		private class Target
		{
			public Vector3 Position;
			public Weapon Weapon;
			public bool PlayerTargets;
			public float Timeout;

			public Target() {}
			
			public void execute()
			{
				Weapon.doDamageInRadius(Position, null, PlayerTargets);
			}
		}
	}
}
