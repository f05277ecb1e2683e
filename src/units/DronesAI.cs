/*
 * Tracks the ids of the owner's live drones against a cap equal to the ability's NumItems plus any
 * component bonus. Ability readiness is refused at the cap, numDronesToSpawn reports the free
 * slots, and getDroneId hands out ids counting up from 1.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using utils;
using combat;
using world;

namespace units {
	public class DronesAI : PlayerAI {
		private List<int> m_drones;
		private int m_maxDrones;
		private int m_droneId;

		protected override void Start () {
			base.Start();
			m_droneId = 0;
			m_drones = new List<int>();
			
			
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);

			SpecialAbilityTemplate specTemplate = units.SpecialAbilityTemplate.getTemplate(Mech.Template.SpecialAbility);
			m_maxDrones = specTemplate.NumItems;
			m_maxDrones += ComponentUtils.abilityDronesAddition(Mech, player.MechData);
		}
		
		public override bool AbilityReady() {
			if (m_drones.Count < m_maxDrones) {
				return base.AbilityReady();
			}
			return false;
		}
		
		public int MaxDrones {
			get { return m_maxDrones; }
		}
		
		public int numDronesToSpawn() {
			return m_maxDrones - m_drones.Count;
		}
		
		public int getDroneId() {
			m_droneId++;
			return m_droneId;
		}
		
		public void add(int id) {
			if (m_drones.Contains(id)) {
				// A duplicate is still added after the crash log.
				Logger.Crash("already containes drone " + id);
			}
			m_drones.Add(id);
		}
		public void release(int id) {
			// Only the first matching id is removed.
			if (!m_drones.Remove(id)) {
				Logger.Crash("unable to remove drone " + id);
			}
		}
		
	}
}
