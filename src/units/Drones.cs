/*
 * Spawns the owner's drones one at a time near the owner and sends them out toward a dragged
 * destination. execute limits the destination to MaxRange and a clear grid spot. update then
 * creates one drone every Template.Timeout until m_droneCount reaches zero. m_droneCount is
 * lowered only in the creation callback, which also links each drone to DronesAI and spreads the
 * drones sideways around the destination. m_targets[0] is the start point and m_targets[1] the
 * destination.
 */
using UnityEngine;
using Engine;
using utils;
using combat;
using world;
using units;

namespace units {
	public class Drones : SpecialAbility {

		private DronesAI m_dronesAI;

		float m_createPause = 0f;
		
		int m_droneCount;
		private int m_droneId;
		private int m_lutIndex = 2;

		public Drones(int owner, Mech mech, string template) : base (owner, mech, template) {
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			ObjectManager.Entry ownerEntry = ObjectManager.instance.getEntry(Owner);
			m_dronesAI = ownerEntry.obj.GetComponent<DronesAI>();
			m_lutIndex = ComponentUtils.LUTIndex(mech, player.MechData, 3);
		}

		public override DragSelector getSelector(Vector3 anchor) {
			ObjectManager.Store ownerStore = ObjectManager.instance.getStore(Owner);
			// Fallback cap when the owner has no store; otherwise the cap comes from DronesAI and
			// the anchor moves to the owner's position.
			int maxDrones = 5;
			if (ownerStore != null) {
				anchor = ownerStore.position;
				maxDrones = (ownerStore.unitAi as DronesAI).MaxDrones;
			}
			return new DronesDragSelector(Owner, m_mech, anchor, m_template, maxDrones);
		}
		
		public override bool execute() {
			// Only the free slots are spawned: with a cap of 5 and 2 live drones, this is 3.
			m_droneCount = m_dronesAI.numDronesToSpawn();
			
			Vector3 dir = m_targets[1].position;
			dir -= m_targets[0].position;
			float maxRange = m_template.MaxRange;
			// A point 30 units away with MaxRange 20 is pulled back to 20 units along the same
			// direction.
			if (dir.magnitude > maxRange) {
				dir.Normalize();
				m_targets[1].position = m_targets[0].position + dir * maxRange;
			}
			m_targets[1].position = WorldGrid.instance.getClearPos(m_targets[0].position, m_targets[1].position, 0, 0, false, true, false, m_template.MaxRange);
			
			return base.execute();
		}

		public override bool update(float time) {
			if (m_targets != null) {
				
				if (m_createPause > 0) {
					m_createPause -= time;
				} else {
					// Returning true ends the ability only after all the creation callbacks have
					// lowered the count.
					if (m_droneCount == 0) {
						return true;
					}
					
					int parentId = ObjectManager.instance.getMechGameId(Owner);
					parentId++;
					int droneId = m_dronesAI.getDroneId();
					// The mech game id + 1 goes above bit 24 and the per-mech counter below it:
					// game id 2 and drone 5 give (3 << 24) | 5 = 50331653.
					int id = (parentId << 24) | droneId;

					m_createPause = Template.Timeout;
					
					Vector3 fwd = m_targets[1].position;
					fwd -= m_targets[0].position;
					Vector3 fwdNorm = fwd;
					fwdNorm.Normalize();
					Vector3 sideNorm = Vector3.Cross(fwdNorm, Vector3.up);
					sideNorm.Normalize();
					sideNorm *= 0.5f;
					// Drones appear 0.9 units ahead of the start point and 0.5 to one side,
					// switching sides with the parity of the remaining count.
					fwdNorm *= 0.9f;
					Vector3 droneStart = m_targets[0].position;
					droneStart += fwdNorm;
					
					if (m_droneCount % 2 == 0) {
						droneStart += sideNorm;
					} else {
						droneStart -= sideNorm;
					}
						
					Quaternion droneRot = Quaternion.LookRotation(fwd);
					string drone = m_template.Template;
					CombatInstance.EventQueue.addEvent(new CreateUnit(Owner, m_mech, drone, id, new CreateObject.OnObjectCreated(onDroneCreated), droneStart, droneRot, m_lutIndex));
					droneStart.y = 3.6f; // rough center of DropShip mesh
					CombatInstance.EventQueue.addEvent(new CreateFXLUT("fx:prefabs/misc/DroneRigSpawnFX", droneStart, droneRot, m_lutIndex));
				}
			}	
			return false;
		}
		
		private void onDroneCreated(GameObject obj) {
			if (obj == null) {
				Logger.Crash("onDroneCreated: null obj");
				return;
			}
			PlayerDroneAI droneAi = obj.GetComponent<PlayerDroneAI>();
			if (droneAi == null) {
				Logger.Crash("onDroneCreated: null ai");
				return;
			}
			
			// Drones pass through player mechs instead of colliding with them.
			foreach (GameObject go in ObjectManager.instance.PlayerMechs) {
				ObjectManager.Entry entry = ObjectManager.instance.getEntry(go.GetInstanceID());
				if (entry != null) {
					Physics.IgnoreCollision(go.collider, obj.collider);
				}
			}
			
			droneAi.SetDronesAI(m_dronesAI, this);

			if (m_targets == null) { // targets can be cleared before drones are created!
				obj.SendMessage("MoveToPosition", obj.transform.position);
			} else {
				// Uses the count before the decrement below, so each drone gets a different
				// sideways slot.
				Vector3 destination = getDroneDestination(m_droneCount);
				obj.SendMessage("MoveToPosition", destination);
				if (Random.value < 0.5f) {
					UnityUtils.playAnimation(obj, "Launch02", false);
				} else {
					UnityUtils.playAnimation(obj, "Launch01", false);
				}
			}
			m_droneCount--;	
		}
		
		private Vector3 getDroneDestination(int index) {
			Vector3 fwd = m_targets[1].position;
			fwd -= m_targets[0].position;
			fwd.Normalize();
			
			// Sideways spread is (index / MaxDrones - 0.5) * 5 units: with MaxDrones 5, index 5
			// gives +2.5 and index 1 gives -1.5.
			float pc = (float)index;
			pc /= (float)m_dronesAI.MaxDrones;
			pc -= 0.5f;

			Vector3 sideNorm = Vector3.Cross(fwd, Vector3.up);
			Vector3 droneMove = m_targets[1].position;
			droneMove += sideNorm * pc * 5; // length to spread out drones
			droneMove = WorldGrid.instance.getClearPos(m_targets[0].position, droneMove, 0, 0, false, true, false, m_template.MaxRange);
			return droneMove;
		}
	}
}
