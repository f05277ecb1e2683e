using System;
using UnityEngine;
using Engine;
using settings;
using units.states;

namespace units
{
	/// <summary>
	/// AI of a drone launched by a player mech's Drones ability. The drone is a player unit: it
	/// flies to the point it is sent to (MoveToPosition), then looks for the nearest enemy and
	/// attacks it until it is gone, and looks again. Its gun is the ability's weapon, or its enemy
	/// template's when the ability has none. The owning mech's DronesAI counts it until it dies.
	/// </summary>
	public class PlayerDroneAI : PlayerControlledAI
	{
		private const float NEW_TARGET_TIMEOUT = 0.5f;

		public SpecialAbilityTemplate MechAbilityTemplate;

		private EnemyTemplate m_template;
		private Statemachine m_stateMachine;
		private DronesAI m_dronesAI;
		private Drones m_drones;
		private Vector3 m_destination;
		private float m_newTargetTimeout;
		private bool m_pendingMove;
		private bool m_registered;

		protected override void Start()
		{
			base.Start();
			ObjectManager.instance.registerPlayerUnit(gameObject);
			m_registered = true;

			string weapon = null;
			if (MechAbilityTemplate != null && MechAbilityTemplate.getWeapon() != null)
			{
				weapon = MechAbilityTemplate.getWeapon().Id;
			}
			else if (m_template != null)
			{
				weapon = m_template.Weapon;
			}
			if (weapon != null)
			{
				Weapon = combat.Weapon.Create(gameObject, weapon);
			}

			m_stateMachine = new Statemachine(gameObject, "PlayerDroneAI");
			m_stateMachine.addState("moveToPosition", new MoveOnPathState("findTarget", "findTarget", gameObject));
			m_stateMachine.addState("findTarget", new UpperBodyFindTargetState("attackTarget", this));
			m_stateMachine.addState("attackTarget", new AttackTargetState("findTarget", "findTarget", this));
			m_stateMachine.addState("idle", new IdleState());
			// A move ordered before Start is carried out first.
			CombatInstance.AIProcess.addStateMachine(m_stateMachine, m_pendingMove ? "moveToPosition" : "findTarget");
			m_pendingMove = false;
			combat.CombatDispatcher.instance.OnCombatComplete += onCombatComplete;
		}

		protected override void OnDestroy()
		{
			if (m_stateMachine != null)
			{
				combat.CombatDispatcher.instance.OnCombatComplete -= onCombatComplete;
				CombatInstance.AIProcess.removeStateMachine(m_stateMachine);
				m_stateMachine = null;
			}
			releaseFromOwner();
			if (m_registered)
			{
				ObjectManager.instance.unregisterPlayerUnit(gameObject);
				m_registered = false;
			}
			base.OnDestroy();
		}

		/// <summary>
		/// Ties the drone to the mech that launched it; the mech's AI counts its live drones.
		/// </summary>
		public void SetDronesAI(DronesAI dronesAI, Drones drones)
		{
			m_dronesAI = dronesAI;
			m_drones = drones;
			if (m_dronesAI != null)
			{
				m_dronesAI.add(gameObject.GetInstanceID());
			}
		}

		private void releaseFromOwner()
		{
			if (m_dronesAI != null)
			{
				m_dronesAI.release(gameObject.GetInstanceID());
				m_dronesAI = null;
			}
			m_drones = null;
		}

		public override void Killed()
		{
			releaseFromOwner();
			base.Killed();
		}

		void MoveToPosition(Vector3 pos)
		{
			Position = pos;
			Destination = pos;
			if (m_stateMachine == null)
			{
				m_pendingMove = true;
			}
			else
			{
				m_stateMachine.setState("moveToPosition");
			}
		}

		public override Vector3 Destination
		{
			get { return m_destination; }
			set { m_destination = value; }
		}

		public override UnitTemplate Template
		{
			get { return m_template; }
			set { m_template = value as EnemyTemplate; }
		}

		public override float TargetAquireRange
		{
			get { return Weapon != null ? Weapon.getMaxRange() : 0f; }
		}

		/// <summary>
		/// Drones do not keep the player from losing; only mechs do.
		/// </summary>
		public override bool preventsDefeat()
		{
			return false;
		}

		public override void updateTarget(int ownerId, float time)
		{
			if (Weapon != null && !Weapon.canRetarget())
			{
				return;
			}
			m_newTargetTimeout -= time;
			if (m_newTargetTimeout <= 0f)
			{
				m_newTargetTimeout = NEW_TARGET_TIMEOUT;
				int newTarget = combat.CombatUtils.getTarget(ownerId, ObjectManager.instance.CopyEnemyUnits());
				if (newTarget != Int32.MinValue && Target != newTarget)
				{
					Target = newTarget;
				}
			}
		}

		protected override Statemachine Statemachine
		{
			get { return m_stateMachine; }
		}

		private void onCombatComplete()
		{
			if (m_stateMachine != null)
			{
				m_stateMachine.setState("idle");
			}
			if (Weapon != null)
			{
				Weapon.combatComplete();
			}
		}
	}
}
